/*
 * Factory contract returning an instance of the requested type T.
 */
namespace Garsabex.Platform.Implementations.SymitarConnect.Infrastructure {
    public interface IProviderFactory {
        T Create<T>();
    }
}
