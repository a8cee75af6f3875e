/*
 * Wraps a solution or project file that can be rebuilt with devenv or opened with its associated
 * program. Build runs a full rebuild synchronously, treats exit code 0 as success, and raises
 * Compiled or CompileFailed before returning the result.
 */
namespace LanviVex.VisualStudio
{
    using System;
    using System.Diagnostics;
    using System.IO;
    public class VsItem
    {
        /// <summary>
        /// Concatenation treats an unset VS90COMNTOOLS as empty, which leaves a relative devenv
        /// path.
        /// </summary>
        public readonly string DEFAULT_DEVENV = Environment.GetEnvironmentVariable("VS90COMNTOOLS") + @"..\IDE\devenv.exe";
        public VsItem(FileInfo item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            _Item = item;
        }
        public event EventHandler Compiled;
        public event EventHandler CompileFailed;
        

        private FileInfo _Item;
        public FileInfo Item
        {
            get { return _Item; }
        }



        

        public bool Build()
        {
            
            Process build = new Process();

            // Enter in the command line arguments, everything you would enter after the executable name itself
            build.StartInfo = new ProcessStartInfo()
            {
                FileName = DEFAULT_DEVENV,
                Arguments = string.Format("\"{0}\" /rebuild", _Item.FullName)
            };

             // Go
            build.Start();
            build.WaitForExit();
            bool buildSucceed = build.ExitCode == 0;
            build.Dispose();
            if (buildSucceed)
            {
                OnCompiled();
            }
            else 
            {
                OnCompiledFailed();
            }
            return buildSucceed;
        }

        protected virtual void OnCompiledFailed()
        {
            if (CompileFailed != null)
            {
                CompileFailed(this, EventArgs.Empty);
            }
        }

        protected virtual void OnCompiled()
        {
            if (Compiled != null)
            {
                Compiled(this, EventArgs.Empty);
            }
        }

        public void Launch()
        {
            // Starts the file through the shell's associated program and disposes the returned
            // Process at once without waiting for it.
            using (System.Diagnostics.Process.Start(_Item.FullName))
            {
            }
        }

        /// <summary>
        /// No-op hook that subclasses override to drop cached parse results.
        /// </summary>
        public virtual void Refresh()
        {
        }
    }
}
