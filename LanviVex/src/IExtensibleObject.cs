namespace LanviVex
{
    /// <summary>
    /// An object that hands out extensions of itself
    /// </summary>
    public interface IExtensibleObject
    {
        /// <summary>
        /// Gets the extension of the given type
        /// </summary>
        T GetExtension<T>();
    }
}
