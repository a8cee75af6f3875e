namespace LanviVex.Resource
{
    /// <summary>
    /// Creates resources, disposes them and converts them to the types asked of them
    /// </summary>
    public interface IResourceCreator
    {
        /// <summary>
        /// Creates a new resource
        /// </summary>
        object CreateResource();

        /// <summary>
        /// Disposes a resource this creator made
        /// </summary>
        void Dispose(object resource);

        /// <summary>
        /// Converts a resource this creator made to the type U
        /// </summary>
        U TransformTo<U>(object resource);
    }
}
