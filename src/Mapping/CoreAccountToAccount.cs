/*
 * Maps platform accounts back to core-system accounts, copying properties whose names match and
 * deriving only the account type code.
 */
using Garsabex.Platform.Core.Models;

namespace Garsabex.Platform.Implementations.SymitarConnect.Mapping
{
    public class CoreAccountToAccount : AutoMapper.Profile
    {
        public CoreAccountToAccount() {
            CreateMap<Core.Models.Account, Models.Account>()
                .ForMember(dest => dest.AccountType, opts => opts.MapFrom(src => GetAccountType(src)))
                ;
        }

        /// <summary>
        /// Returns "L" for Credit and Loan accounts. Every other platform type, including CD,
        /// maps to the share code "S".
        /// </summary>
        private string GetAccountType(Account account)
        {
            var accountType = "S";
            switch (account.AccountType)
            {
                case Core.Enums.AccountType.Credit:
                case Core.Enums.AccountType.Loan:
                    accountType = "L";
                    break;
            }
            return accountType;
        }
    }
}
