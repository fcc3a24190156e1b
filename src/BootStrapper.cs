/*
 * Registers this connector's services in a Ninject kernel, and Initalize has to run before any of
 * them is resolved. Each provider is bound under the name "SymitarConnect", so callers resolve it
 * by that name and other implementations of the same interfaces can be bound beside it.
 */
using Garsabex.Platform.Core.Interfaces;
using Garsabex.Platform.Implementations.SymitarConnect.Client;
using Garsabex.Platform.Implementations.SymitarConnect.Infrastructure;
using Garsabex.Platform.Implementations.SymitarConnect.Providers;
using Ninject;

namespace Garsabex.Platform.Implementations.SymitarConnect
{
    public class BootStrapper
    {
        private IKernel kernal;

        public BootStrapper(IKernel kernal)
        {
            this.kernal = kernal;
        }

        public void Initalize(string basePath)
        {
            kernal.Bind<ISocketConnection>().To<SocketConnection>();
            kernal.Bind<IProviderFactory>().To<ProviderFactory>();
            // The kernel builds one configuration manager from basePath and shares it with every
            // class implementing IProviderImp, which includes all five providers below; other
            // requests for IConfigurationManager do not match this binding.
            kernal.Bind<IConfigurationManager>()
                  .To<ImpConfigurationManager>()
                  .WhenInjectedInto<IProviderImp>()
                  .InSingletonScope()
                  .WithConstructorArgument("basePath", basePath);
            kernal.Bind<IAccountProvider>().To<AccountProvider>().Named("SymitarConnect");
            kernal.Bind<IMemberProvider>().To<MemberProvider>().Named("SymitarConnect"); 
            kernal.Bind<ITransferProvider>().To<TransferProvider>().Named("SymitarConnect");
            kernal.Bind<ITransactionProvider>().To<TransactionProvider>().Named("SymitarConnect");
            kernal.Bind<ICheckRequestProvider>().To<CheckRequestProvider>().Named("SymitarConnect");
        }
    }
}
