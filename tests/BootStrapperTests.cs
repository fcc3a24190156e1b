/*
 * Checks the kernel that Platform builds from port 9999, certificate name core.test and a
 * force-accept flag of 1. Each provider interface must resolve to its provider class by the name
 * "SymitarConnect" and, for two of them, through IProviderFactory. A probe class then shows that
 * the bound IConfigurationManager yields a single ImpConfiguration carrying those arguments
 * together with the backend address and the system login.
 */
using Garsabex.Platform.Core.Interfaces;
using Garsabex.Platform.Core.Models.Infrastructure;
using Garsabex.Platform.Implementations.SymitarConnect.Infrastructure;
using Garsabex.Platform.Implementations.SymitarConnect.Models;
using Garsabex.Platform.Implementations.SymitarConnect.Providers;
using Ninject;
using Xunit;

namespace SymitarConnect.Tests
{
    public class BootStrapperTests
    {
        /// <summary>
        /// Resolved through the kernel, so its constructor receives whatever IConfigurationManager
        /// the kernel binds. It keeps the result of one GetConfiguration call.
        /// </summary>
        public class ConfigurationProbe : IProviderImp
        {
            public ConfigurationProbe(IConfigurationManager configManager)
            {
                this.Configuration = configManager.GetConfiguration();
            }

            public Configuration Configuration { get; }
        }

        [Fact]
        public void InitalizeBindsTheProvidersAndReadsTheDecryptedSettings()
        {
            var kernel = new Platform(9999, "core.test", 1).Kernel;

            Assert.IsType<AccountProvider>(kernel.Get<IAccountProvider>("SymitarConnect"));
            Assert.IsType<MemberProvider>(kernel.Get<IMemberProvider>("SymitarConnect"));
            Assert.IsType<TransferProvider>(kernel.Get<ITransferProvider>("SymitarConnect"));
            Assert.IsType<TransactionProvider>(kernel.Get<ITransactionProvider>("SymitarConnect"));
            Assert.IsType<CheckRequestProvider>(kernel.Get<ICheckRequestProvider>("SymitarConnect"));
            // Only the account and check-request providers are checked through the factory; the
            // other three are checked by name only.
            var factory = kernel.Get<IProviderFactory>();
            Assert.IsType<AccountProvider>(factory.Create<IAccountProvider>());
            Assert.IsType<CheckRequestProvider>(factory.Create<ICheckRequestProvider>());

            var config = Assert.IsType<ImpConfiguration>(kernel.Get<ConfigurationProbe>().Configuration);
            // Two probes resolved separately must see the very same configuration object, not
            // equal copies.
            Assert.Same(config, kernel.Get<ConfigurationProbe>().Configuration);
            // "localhost" is not an argument to Platform, so this value has to come from the
            // settings the kernel reads.
            Assert.Equal("localhost", config.BackendAddress);
            Assert.Equal(9999, config.Port);
            Assert.Equal("HOMEBANK", config.SysUsername);
            Assert.Equal("corepass", config.SysPassword);
            Assert.Equal("core.test", config.ServerCertificateName);
            Assert.Equal(1, config.forceAccept);
        }
    }
}
