namespace LanviVex.Resource
{
    /// <summary>
    /// Keeps named resources with their creators and lifetimes
    /// </summary>
    public interface IResourceKeeper
    {
        /// <summary>
        /// Adds a named resource
        /// </summary>
        void AddResource(string name, IResourceCreator creator, IResourceLifeTimeManager lifeTime);
    }
}
