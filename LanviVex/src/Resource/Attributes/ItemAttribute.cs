/*
 * Resource attribute that describes a file-system item by path and an optional deployment
 * directory, and passes both to a FileSystemResourceCreator when a creator is requested.
 */
using System;
using System.IO;

namespace LanviVex.Resource.Attributes
{
    public class ItemAttribute : ResourceAttribute
    {
        public ItemAttribute(string name, string itemPath, Type lifeTime)
            : base(name, lifeTime)
        {
            this.ItemPath = itemPath;
        }

        public String ItemPath
        {
            get;
            set;
        }

        /// <summary>
        /// Not set by the constructor, so it can only be given as a named attribute argument.
        /// </summary>
        public DirectoryInfo DeploiementPath
        {
            get;
            set;
        }

        public override IResourceCreator CreateResourceCreator()
        {
            return new ResourceCreators.FileSystemResourceCreator(this.ItemPath, this.DeploiementPath);
        }
    }
}
