/*
 * Locates a C# project's built assemblies by reading the project file as text. The first
 * OutputPath element gives the debug output folder, the second the release folder, and
 * AssemblyName gives the file name. Parsing runs lazily on first access to either output property
 * and again after Refresh, and the compiled checks test whether those files exist.
 */
namespace LanviVex.VisualStudio
{
    using System;
    using System.IO;
    using System.Text.RegularExpressions;
    public class Project : VsItem
    {

        public Project(FileInfo project)
            : base(project)
        {
        }
        FileInfo _OutputDebugAssembly;

        FileInfo _OutputReleaseAssembly;

        bool _ShouldRefresh = true;
        public override void Refresh()
        {
            _ShouldRefresh = true;
        }
        public bool IsDebugCompiled
        {
            get
            {
                // FileInfo caches file state, so it is refreshed before Exists is read.
                OutputDebugAssembly.Refresh();
                return OutputDebugAssembly.Exists;
            }
        }

        public bool IsRealeaseCompiled
        {
            get 
            {
                OutputReleaseAssembly.Refresh();
                return OutputReleaseAssembly.Exists;
            }
        }

        public FileInfo OutputDebugAssembly
        {
            get 
            {
                if (_ShouldRefresh)
                {
                    ParseProject();
                }
                return _OutputDebugAssembly; 
            }
        }

        private void ParseProject()
        {
            Regex outputPathReg = new Regex("<OutputPath>([^<]*)</OutputPath>");
            string csprojFile = File.ReadAllText(Item.FullName);
            MatchCollection outputPathMatches = outputPathReg.Matches(csprojFile);

            Regex assemblyNameReg = new Regex("  <AssemblyName>([^<]*)</AssemblyName>");
            Match assemblyNameMatch = assemblyNameReg.Match(csprojFile);

            var assemblyName = assemblyNameMatch.Groups[1].Value;

            // A project file without any OutputPath element makes this index throw.
            var debugMatch = outputPathMatches[0];
            // A single OutputPath serves every configuration
            var releaseMatch = outputPathMatches[Math.Min(1, outputPathMatches.Count - 1)];

            // Prefers an existing .dll and otherwise returns the .exe path, whether or not it
            // exists. OutputPath bin\Debug\ with name Foo gives <project dir>\bin\Debug\Foo.dll,
            // or Foo.exe when no dll is there.
            Func<Match, FileInfo> getPathFromMatch = match =>
            {
                DirectoryInfo projectOutputDir = new DirectoryInfo(Path.Combine(Item.Directory.FullName, match.Groups[1].Value));
                FileInfo dll = new FileInfo(Path.Combine(projectOutputDir.FullName, assemblyName + ".dll"));
                if (dll.Exists)
                {
                    return dll;
                }
                else
                {
                    return new FileInfo(Path.Combine(projectOutputDir.FullName, assemblyName + ".exe"));
                }
            };
            _OutputDebugAssembly = getPathFromMatch(debugMatch);
            _OutputReleaseAssembly = getPathFromMatch(releaseMatch);

            _ShouldRefresh = false;
        }
        
        public FileInfo OutputReleaseAssembly
        {
            get
            {
                if (_ShouldRefresh)
                {
                    ParseProject();
                }
                return _OutputReleaseAssembly;
            }
        }
    }
}
