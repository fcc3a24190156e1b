/*
 * Wraps a Ninject kernel so callers can resolve instances of any bound type on demand; the
 * lifetime of each instance follows the kernel's bindings.
 */
using Ninject;

namespace Garsabex.Platform.Implementations.SymitarConnect.Infrastructure
{
    /// <summary>
    /// Used to resolve many instances when needing a factory
    /// </summary>
    public class ProviderFactory : IProviderFactory
    {
        private readonly IKernel _kernel;

        public ProviderFactory(IKernel kernel)
        {
            _kernel = kernel;
        }

        public T Create<T>()
        {
            return _kernel.Get<T>();
        }
    }
}
