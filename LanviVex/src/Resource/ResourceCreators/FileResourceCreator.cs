/*
 * Creates a file resource by copying a source file into a new, uniquely named subdirectory of a
 * destination directory, and disposes of it by deleting that copy and the subdirectory. The name
 * prefix marks folders this class created, so disposal only acts on files inside such folders.
 * String and Uri inputs can be converted to FileInfo through the transforms registered in
 * Populate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LanviVex.Resource.Conversions;
using LanviVex.Resource.Conversions.Common;

namespace LanviVex.Resource.ResourceCreators
{
    public class FileResourceCreator : ResourceCreatorBase<FileInfo>
    {
        private const string PREFIXE = "fileres-";


        protected override void DoDispose(FileInfo type)
        {
            // A file whose parent folder lacks the prefix is left untouched.
            if (type.Directory.Name.StartsWith(PREFIXE))
            {
                if (type.Exists)
                {
                    type.Delete();
                }

                // Only files are counted, not subfolders. If other files remain, the folder is
                // kept and an exception is raised.
                if (type.Directory.GetFiles().Length == 0)
                {
                    type.Directory.Delete();
                }
                else
                {
                    throw new Exception("Directory is not empty " + type.Directory.FullName);
                }
            }
        }

        public FileResourceCreator(FileInfo source, DirectoryInfo destination)
        {
            if (destination == null)
                throw new ArgumentNullException("destination");

            if (source == null)
                throw new ArgumentNullException("source");

            this.Source = source;
            this.Destination = destination;
        }

        /// <summary>
        /// The destination defaults to the application domain's base directory.
        /// </summary>
        public FileResourceCreator(FileInfo source)
            : this(source, new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory))
        {
        }

        public FileInfo Source
        {
            get;
            private set;
        }

        public DirectoryInfo Destination
        {
            get;
            private set;
        }

        protected override FileInfo DoCreateResource()
        {
            if (!this.Destination.Exists)
            {
                this.Destination.Create();
            }

            // A new Guid on each call keeps copies of the same source from colliding.
            DirectoryInfo di = this.Destination.CreateSubdirectory(PREFIXE + Guid.NewGuid().ToString());
            FileInfo fi = this.Source.CopyTo(Path.Combine(di.FullName, Source.Name));
            return fi;
        }

        protected override void Populate(TypeTransformationGraph graph)
        {
            graph.Add(new StringToFileInfo());
            graph.Add(new UriToFileInfo());
        }
    }
}
