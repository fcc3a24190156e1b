/*
 * Extends the platform Configuration with a server certificate name and an integer forceAccept
 * value.
 */
using Garsabex.Platform.Core.Models.Infrastructure;
namespace Garsabex.Platform.Implementations.SymitarConnect.Models
{
    public class ImpConfiguration : Configuration
    {
        public string ServerCertificateName { get; set; }

        public int forceAccept { get; set; }
    }
}
