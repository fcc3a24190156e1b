/*
 * Adds the same two settings as ImpConfiguration, a certificate name and forceAccept, on a
 * separate Configuration subclass.
 */
using Garsabex.Platform.Core.Models.Infrastructure;
namespace Garsabex.Platform.Implementations.SymitarConnect.Models
{
    public class SocketConfiguration : Configuration
    {
        public string ServerCertificateName { get; set; }

        public int forceAccept { get; set; }
    }
}
