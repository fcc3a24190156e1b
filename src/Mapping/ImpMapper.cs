/*
 * Builds one AutoMapper mapper that holds all five account, member, transaction and transfer
 * profiles. The constructor calls GetExpression to collect the profiles before the base Mapper
 * compiles its configuration, so a new profile takes effect only once it is added there.
 */
namespace Garsabex.Platform.Implementations.SymitarConnect.Mapping
{
    public class ImpMapper : AutoMapper.Mapper
    {
        public ImpMapper() : base(new AutoMapper.MapperConfiguration(GetExpression()))
        {
        }

        private static AutoMapper.Configuration.MapperConfigurationExpression GetExpression()
        {
            var config = new AutoMapper.Configuration.MapperConfigurationExpression();
            config.AddProfile<AccountToCoreAccount>();
            config.AddProfile<MemberToCoreMember>();
            config.AddProfile<TransactionToCoreTransaction>();
            config.AddProfile<CoreTransferToTransfer>();
            config.AddProfile<CoreAccountToAccount>();
            return config;
        }
    }
}
