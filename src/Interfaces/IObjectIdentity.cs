namespace EasyFirewall.Interfaces
{
    /// <summary>
    /// Hashes a chosen set of an object's properties.
    /// </summary>
    /// <typeparam name="T">The type naming the properties.</typeparam>
    public interface IObjectIdentity<T>
    {
        /// <summary>
        /// The hash code of the given properties.
        /// </summary>
        int GetPropertyHashCode(T propertiesToHash);
    }
}
