/*
 * Tests that a Visual Studio solution and its projects can be read, built and checked for output
 * assemblies. Each test first copies the sample sources into a fresh temporary folder with
 * CopySample. It then builds either the whole solution or one project. It checks the outcome
 * through the build result, the compile events and the debug and release output paths.
 */
using System;
using System.IO;
using System.Linq;
using LanviVex.VisualStudio;
using Xunit;

namespace LanviVex.Tests
{
    public class VisualStudioTests
    {
        static DirectoryInfo CopySample()
        {
            // Points VS90COMNTOOLS at the repository's stub tools folder, found five levels above
            // the test binaries. The variable is process-wide, so it stays set for later tests.
            Environment.SetEnvironmentVariable("VS90COMNTOOLS", Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/VisualStudio/Common7/Tools/")));
            // A new GUID-named folder on each call keeps the build outputs of separate tests
            // apart.
            var root = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "vs-" + Guid.NewGuid()));
            foreach (var file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data/VisualStudio"), "*", SearchOption.AllDirectories))
            {
                // The offset 13 skips "VisualStudio" (12 characters) and the separator after it,
                // so ".../data/VisualStudio/Lib/Lib.cs" lands at "Lib/Lib.cs" under root.
                var copy = new FileInfo(Path.Combine(root.FullName, file.Substring(file.IndexOf("VisualStudio") + 13)));
                // File.Copy does not create missing folders, so each subfolder is made first.
                copy.Directory.Create();
                File.Copy(file, copy.FullName);
            }
            return root;
        }

        [Fact]
        public void SolutionListsItsProjectsAndBuildsThem()
        {
            var root = CopySample();
            var solution = new Solution(new FileInfo(Path.Combine(root.FullName, "Sample.sln")));
            // Projects come back in solution order, Lib before App, so the index-based lookups
            // below rely on that order.
            Assert.Equal(new[] { "Lib.csproj", "App.csproj" }, solution.Projects.Select(p => p.Item.Name));
            Assert.False(solution.IsDebugCompiled);
            Assert.False(solution.Projects[0].IsDebugCompiled);

            var compiled = false;
            solution.Compiled += (s, e) => compiled = true;
            Assert.True(solution.Build());
            Assert.True(compiled);

            // Refresh runs before the flags are read again, so they reflect the outputs the build
            // just wrote.
            solution.Refresh();
            Assert.True(solution.IsDebugCompiled);
            var lib = solution.Projects[0];
            var app = solution.Projects[1];
            lib.Refresh();
            Assert.True(lib.IsDebugCompiled);
            // Backslashes are turned into forward slashes before GetFullPath, so the Windows-style
            // output paths compare equal on any platform.
            Assert.Equal(Path.Combine(root.FullName, "Lib", "bin", "Debug", "Lib.dll"), Path.GetFullPath(lib.OutputDebugAssembly.FullName.Replace('\\', '/')));
            Assert.Equal(Path.Combine(root.FullName, "App", "bin", "Debug", "App.exe"), Path.GetFullPath(app.OutputDebugAssembly.FullName.Replace('\\', '/')));
            Assert.Equal(Path.Combine(root.FullName, "App", "bin", "Release", "App.exe"), Path.GetFullPath(app.OutputReleaseAssembly.FullName.Replace('\\', '/')));
            // Only the debug configuration was built, so no release output exists.
            Assert.False(app.IsRealeaseCompiled);
        }

        [Fact]
        public void ProjectThatDoesNotCompileFails()
        {
            var root = CopySample();
            var broken = new Project(new FileInfo(Path.Combine(root.FullName, "Broken", "Broken.csproj")));
            var failed = false;
            broken.CompileFailed += (s, e) => failed = true;
            Assert.False(broken.Build());
            Assert.True(failed);
            Assert.False(broken.IsDebugCompiled);
            // For the failed project, the debug and release output paths are expected to be
            // identical.
            Assert.Equal(broken.OutputDebugAssembly.FullName, broken.OutputReleaseAssembly.FullName);
        }
    }
}
