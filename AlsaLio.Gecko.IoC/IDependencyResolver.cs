/*
 * Defines resolving a registered service by its type.
 */
namespace AlsaLio.Gecko.Infrastructure
{
    /// <summary>
    /// Interface of the dependency resolver
    /// </summary>
    public interface IDependencyResolver
    {
        /// <summary>
        /// Returns the registered service of type T.
        /// </summary>
        T Resolve<T>();
    }
}
