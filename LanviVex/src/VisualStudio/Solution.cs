/*
 * Reads a solution file as text to list its C# projects and caches the Project objects until
 * Refresh. It reports the solution compiled for a configuration only when every project's output
 * assembly exists; a solution with no projects counts as compiled.
 */
namespace LanviVex.VisualStudio
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;

    

    public class Solution : VsItem
    {
        public Solution(FileInfo solution)
            : base(solution)
        {
        }

        public bool IsDebugCompiled
        {
            get
            {
                foreach (var project in Projects)
                {
                    if (!project.IsDebugCompiled)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public bool IsRealeaseCompiled
        {
            get
            {
                foreach (var project in Projects)
                {
                    if (!project.IsRealeaseCompiled)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        Project[] _Projects;
        public Project[] Projects
        {
            get
            {
                if (_Projects == null)
                {
                    _Projects = ParseProjects();
                }
                return _Projects;
            }
        }

        public override void Refresh()
        {
            // Dropping the array means new Project objects, which parse their files afresh, are
            // built on next access.
            _Projects = null;
        }

        private Project[] ParseProjects()
        {
            List<Project> projects = new List<Project>();
            string slnFile = File.ReadAllText(Item.FullName);
            // Captures the second quoted value after the equals sign of each Project line, the
            // path relative to the solution folder: for Project(...) = "Core", "src\Core.csproj",
            // ... it captures src\Core.csproj.
            Regex projectRegex = new Regex("Project[^=]*= \"[^\"]*\", \"([^\"]*)\"");
            MatchCollection matches = projectRegex.Matches(slnFile);
            string rootDir = Item.Directory.FullName;
            foreach (Match match in matches)
            {
                var path = match.Groups[1].Value;
                // Entries whose path is not a csproj, such as solution folders, are skipped.
                if (path.EndsWith("csproj"))
                {
                    projects.Add(new Project(new FileInfo(Path.Combine(rootDir, path))));
                }
            }

            return projects.ToArray();
        }
    }
}
