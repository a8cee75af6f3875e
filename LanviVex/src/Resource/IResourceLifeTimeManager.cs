namespace LanviVex.Resource
{
    /// <summary>
    /// Decides when the resources of a creator are made and disposed
    /// </summary>
    public interface IResourceLifeTimeManager
    {
        /// <summary>
        /// Keeps the creator whose resources this manager hands out
        /// </summary>
        void Keep(IResourceCreator creator);

        /// <summary>
        /// Gets the current resource as a T
        /// </summary>
        T Get<T>();

        /// <summary>
        /// Disposes the resources still alive
        /// </summary>
        void Clean();
    }
}
