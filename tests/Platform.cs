/*
 * Builds a per-test copy of the service's configuration and a Ninject kernel set up by
 * BootStrapper, so providers can be resolved against any chosen port. The constructor reads the
 * shipped config.json, overrides the port, certificate name and forceAccept, and writes the result
 * under a fresh temp folder. It then binds ISecurity and initialises BootStrapper on that folder,
 * and Provider resolves the bindings named SymitarConnect.
 */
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
    public class Platform
    {
        public Platform(int port, string serverCertificateName = "", int forceAccept = 0)
        {
            var config = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Config", "SymitarConnect", "config.json")));
            config["Port"] = port;
            config["ServerCertificateName"] = serverCertificateName;
            config["forceAccept"] = forceAccept;
            // A new GUID-named folder for each instance keeps each Platform's config apart from
            // every other's.
            this.BasePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(this.BasePath, "Config", "SymitarConnect"));
            File.WriteAllText(Path.Combine(this.BasePath, "Config", "SymitarConnect", "config.json"), config.ToString());

            this.Kernel = new StandardKernel();
            this.Kernel.Bind<ISecurity>().To<Base64Security>();
            new BootStrapper(this.Kernel).Initalize(this.BasePath);
        }

        public string BasePath { get; }

        public IKernel Kernel { get; }

        public T Provider<T>() => this.Kernel.Get<T>("SymitarConnect");
    }
}
