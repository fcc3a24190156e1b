/*
 * Loads the connector's settings once, at construction, from Config/SymitarConnect/config.json
 * under the given base path and replaces the stored system password with its decrypted form, so
 * every GetConfiguration call returns that same decrypted instance.
 */
using System.IO;
using Newtonsoft.Json;
using Garsabex.Common.Core.Interfaces;
using Garsabex.Platform.Core.Interfaces;
using Garsabex.Platform.Implementations.SymitarConnect.Models;
using Garsabex.Platform.Core.Models.Infrastructure;

namespace Garsabex.Platform.Implementations.SymitarConnect.Infrastructure
{
    public class ImpConfigurationManager : IConfigurationManager
    {
        private ImpConfiguration config;

        public ImpConfigurationManager(string basePath, ISecurity security)
        {
            this.config = JsonConvert.DeserializeObject<ImpConfiguration>(File.ReadAllText(Path.Combine(basePath, "Config", "SymitarConnect", "config.json")));
            this.config.SysPassword = security.Decrypt(this.config.SysPassword);
        }
        public Configuration GetConfiguration()
        {
            return this.config;
        }
    }
}
