/*
 * Chooses a directory creator or a file creator for the path once, at construction, and passes
 * every call to it, so callers treat both kinds alike.
 */
using System.IO;

namespace LanviVex.Resource.ResourceCreators
{
    /// <summary>
    /// Hands out copies of the file or of the folder that a path names
    /// </summary>
    public class FileSystemResourceCreator : IResourceCreator
    {
        private readonly IResourceCreator _Inner;

        public FileSystemResourceCreator(string itemPath, DirectoryInfo deploymentPath)
        {
            // A path that is not an existing folder, including one that does not exist at all, is
            // handled as a file.
            if (Directory.Exists(itemPath))
            {
                var source = new DirectoryInfo(itemPath);
                // A null deploymentPath picks the inner creator's one-argument constructor,
                // leaving the destination to that creator.
                _Inner = deploymentPath == null ? new DirectoryResourceCreator(source) : new DirectoryResourceCreator(source, deploymentPath);
            }
            else
            {
                var source = new FileInfo(itemPath);
                _Inner = deploymentPath == null ? new FileResourceCreator(source) : new FileResourceCreator(source, deploymentPath);
            }
        }

        public object CreateResource()
        {
            return _Inner.CreateResource();
        }

        public void Dispose(object resource)
        {
            _Inner.Dispose(resource);
        }

        public U TransformTo<U>(object resource)
        {
            return _Inner.TransformTo<U>(resource);
        }
    }
}
