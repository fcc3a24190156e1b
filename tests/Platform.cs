using System;
using System.IO;
using Garsabex.Common.Core;
using Garsabex.Common.Core.Interfaces;
using Garsabex.Platform.Implementations.SymitarConnect;
using Newtonsoft.Json.Linq;
using Ninject;

namespace SymitarConnect.Tests
{
    /// <summary>
    /// Does the platform's part: a base path holding config.json, a kernel with ISecurity bound,
    /// and BootStrapper.Initalize on it.
    /// </summary>
    public static class Platform
    {
        public static IKernel Start(int port, string serverCertificateName = "", int forceAccept = 0)
        {
            var config = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Config", "SymitarConnect", "config.json")));
            config["Port"] = port;
            config["ServerCertificateName"] = serverCertificateName;
            config["forceAccept"] = forceAccept;
            var basePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(basePath, "Config", "SymitarConnect"));
            File.WriteAllText(Path.Combine(basePath, "Config", "SymitarConnect", "config.json"), config.ToString());

            var kernel = new StandardKernel();
            kernel.Bind<ISecurity>().To<Base64Security>();
            new BootStrapper(kernel).Initalize(basePath);
            return kernel;
        }
    }
}
