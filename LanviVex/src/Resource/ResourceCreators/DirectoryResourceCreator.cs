/*
 * Provides disposable copies of a source directory. Each resource is a full copy placed in its own
 * uniquely named dirres- folder under the destination, which defaults to the application base
 * directory, and disposing removes that whole folder. String and Uri conversions to a directory
 * are registered in the conversion graph.
 */
namespace LanviVex.Resource.ResourceCreators
{
    using LanviVex.Resource.Conversions;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using LanviVex.Resource.Conversions.Common;
    public class DirectoryResourceCreator: ResourceCreatorBase<DirectoryInfo>
    {
        private const string PREFIXE = "dirres-";

        public DirectoryInfo Source { get; private set; }

        public DirectoryInfo Destination { get; private set; }

        /// <summary>
        /// Depth first: read-only flags are cleared because deleting a read-only file throws, and
        /// each subdirectory is emptied before its non-recursive Delete, which fails on a non-empty
        /// directory.
        /// </summary>
        public static void DeleteContentOfDirectory(DirectoryInfo dir)
        {
            foreach (var file in dir.GetFiles())
            {
                file.IsReadOnly = false;
                file.Delete();
            }
            foreach (var subDir in dir.GetDirectories())
            {
                DeleteContentOfDirectory(subDir);
                subDir.Delete();
            }
        }

        /// <summary>
        /// Creates destination\&lt;source name&gt; and copies into it recursively; copying a folder
        /// named in into root R returns R\in.
        /// </summary>
        public static DirectoryInfo CopyDirectoryInThisDirectory(DirectoryInfo source,
            DirectoryInfo destination)
        {
            var newDir = destination.CreateSubdirectory(source.Name);

            foreach (var file in source.GetFiles())
            {
                file.CopyTo(Path.Combine(newDir.FullName, file.Name));
            }
            foreach (var subDir in source.GetDirectories())
            {
                CopyDirectoryInThisDirectory(subDir, newDir);
            }

            return newDir;
        }


        protected override void DoDispose(DirectoryInfo type)
        {
            // Only a parent whose name has the dirres- prefix is removed, so directories not
            // produced by DoCreateResource keep their parent.
            if (type.Parent.Name.StartsWith(PREFIXE))
            {
                DeleteContentOfDirectory(type.Parent);
                type.Parent.Delete();
            }
        }

        protected override DirectoryInfo DoCreateResource()
        {
            if(!Destination.Exists)
            {
                Destination.Create();
            }
            // A new GUID on each call keeps separate copies of the same source apart.
            var newRoot = Destination.CreateSubdirectory(PREFIXE + Guid.NewGuid().ToString());

            return CopyDirectoryInThisDirectory(this.Source, newRoot);
        }

        public DirectoryResourceCreator(DirectoryInfo source, DirectoryInfo destination)
        {
            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            this.Source = source;
            this.Destination = destination;
        }

        public DirectoryResourceCreator(DirectoryInfo source)
            : this(source, new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory))
        {
        }

        protected override void Populate(TypeTransformationGraph graph)
        {
            graph.Add(new StringToDirectory());
            graph.Add(new UriToDirectory());
           
            
        }
    }
}
