/*
 * Tests the resource library: a graph of type conversions, Item attributes that register file and
 * folder resources, URI handling in the directory creator, and the lifetimes that create, hand out
 * and clean resources. Keeper stores each attribute-declared resource under its name so the tests
 * can fetch it. Counter is a creator that counts creations and disposals. The TestMethodLifeTime
 * tests call Get from methods marked [TestMethod]. That lifetime refuses Get outside such a method
 * and gives each marked method its own resource.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.CompilerServices;
using LanviVex.Database.SqlDatabase;
using LanviVex.Resource;
using LanviVex.Resource.Attributes;
using LanviVex.Resource.Conversions;
using LanviVex.Resource.Conversions.Common;
using LanviVex.Resource.Conversions.Database;
using LanviVex.Resource.LifeTime.Common;
using LanviVex.Resource.LifeTime.MsTest;
using LanviVex.Resource.ResourceCreators;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Xunit;
using Assert = Xunit.Assert;

namespace LanviVex.Tests
{
    public class Keeper : IResourceKeeper
    {
        /// <summary>
        /// Maps a resource name to its lifetime. Dictionary.Add throws on a duplicate name.
        /// </summary>
        public readonly Dictionary<string, IResourceLifeTimeManager> Resources = new Dictionary<string, IResourceLifeTimeManager>();

        public void AddResource(string name, IResourceCreator creator, IResourceLifeTimeManager lifeTime)
        {
            // The lifetime gets its creator before it is stored, so any entry found is ready for
            // Get.
            lifeTime.Keep(creator);
            Resources.Add(name, lifeTime);
        }
    }

    public class ResourceTests
    {
        [Fact]
        public void GraphConvertsAlongPathsAndInverseEdges()
        {
            var graph = new TypeTransformationGraph();
            graph.Add(new SqlDatabaseToSqlConnectionStringBuilder());
            graph.Add(new StringToSqlConnectionStringBuilder());
            graph.Add(new UriToDirectory());

            // The test expects a string to reach SqlDatabase, with the database name taken from
            // Initial Catalog. It also expects the database to convert back to a string containing
            // that catalog.
            var database = graph.Convert<SqlDatabase>("Data Source=server;Initial Catalog=db");
            Assert.Equal("db", database.Name);
            Assert.Contains("Initial Catalog=db", graph.Convert<string>(database));
            // With these conversions neither DirectoryInfo nor FileInfo is reachable from a
            // database, so both calls throw UnableToTransformException.
            Assert.Throws<UnableToTransformException>(() => graph.Convert<DirectoryInfo>(database));
            Assert.Throws<UnableToTransformException>(() => graph.Convert<FileInfo>(database));
        }

        /// <summary>
        /// The path is relative to the working directory, where the test creates the file before
        /// reading the attributes.
        /// </summary>
        [Item("file", "resource-data/sample.txt", typeof(TransientLifeTime))]
        class DeclaredFile
        {
        }

        [Item("folder", "resource-data", typeof(TransientLifeTime))]
        class DeclaredFolder
        {
        }

        [Fact]
        public void ItemAttributesHandOutTransientCopies()
        {
            Directory.CreateDirectory("resource-data");
            File.WriteAllText("resource-data/sample.txt", "content");
            var keeper = new Keeper();
            ResourceAttribute.AddResourceFromAttributes(keeper, typeof(DeclaredFile));
            ResourceAttribute.AddResourceFromAttributes(keeper, typeof(DeclaredFolder));

            // Get<FileInfo> hands out a copy with the same content under a different path.
            var file = keeper.Resources["file"].Get<FileInfo>();
            Assert.Equal("content", File.ReadAllText(file.FullName));
            Assert.NotEqual(Path.GetFullPath("resource-data/sample.txt"), file.FullName);
            // A transient lifetime makes a new copy on each Get. After this second Get the first
            // copy's folder is gone, and the new path lasts until Clean removes it.
            var path = keeper.Resources["file"].Get<string>();
            Assert.False(file.Directory.Exists);
            Assert.True(File.Exists(path));
            keeper.Resources["file"].Clean();
            Assert.False(File.Exists(path));

            // The same pattern holds for a folder: the copy contains sample.txt, a later Get
            // removes it, and Clean removes the last copy.
            var folder = keeper.Resources["folder"].Get<DirectoryInfo>();
            Assert.True(File.Exists(Path.Combine(folder.FullName, "sample.txt")));
            var folderPath = keeper.Resources["folder"].Get<string>();
            Assert.False(Directory.Exists(folder.FullName));
            keeper.Resources["folder"].Clean();
            Assert.False(Directory.Exists(folderPath));
        }

        [Fact]
        public void DirectoryResourceCreatorTurnsTheUriOfAFolderWithASpaceIntoThatFolder()
        {
            // The space in the folder name checks that the URI's escaped form is turned back into
            // the real path.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "my docs " + Guid.NewGuid()));
            var creator = new DirectoryResourceCreator(folder);
            Assert.Equal(folder.FullName, creator.TransformTo<DirectoryInfo>(new Uri(folder.FullName)).FullName);
            Assert.Equal(folder.FullName, creator.TransformTo<string>(new Uri(folder.FullName)));
        }

        [Fact]
        public void LifeTimesRefuseToWorkWithoutACreatorOrAnAttribute()
        {
            var lifeTime = new TransientLifeTime();
            // Clean with nothing kept must not throw, while Get throws InvalidOperationException.
            lifeTime.Clean();
            Assert.Throws<InvalidOperationException>(() => lifeTime.Get<string>());
            Assert.Throws<ArgumentNullException>(() => lifeTime.Keep(null));
            // FrameLifeTime is expected to reject a type that carries no resource attribute.
            Assert.Throws<InvalidOperationException>(() => new FrameLifeTime(typeof(string)));
            var outsideMarkedMethod = new TestMethodLifeTime();
            outsideMarkedMethod.Keep(new Counter());
            // The calling test is a Fact, not a [TestMethod], so Get throws even though a creator
            // is kept.
            Assert.Throws<InvalidOperationException>(() => outsideMarkedMethod.Get<int>());
        }

        class Counter : IResourceCreator
        {
            public int Created;
            public int Disposed;

            /// <summary>
            /// Returns the running count as the resource: 1 for the first creation, 2 for the next,
            /// so a value shows which creation the caller got.
            /// </summary>
            public object CreateResource()
            {
                return ++Created;
            }

            public void Dispose(object resource)
            {
                Disposed++;
            }

            public U TransformTo<U>(object resource)
            {
                // Only casts, which suits the int these tests request.
                return (U)resource;
            }
        }

        [Fact]
        public void TestMethodLifeTimeKeepsOneResourcePerMethod()
        {
            var counter = new Counter();
            var lifeTime = new TestMethodLifeTime();
            lifeTime.Keep(counter);
            // Both Gets inside one marked method receive resource 1. Clean then disposes it,
            // giving one creation and one disposal.
            Assert.Equal(new[] { 1, 1 }, MarkedMethod(lifeTime));
            lifeTime.Clean();
            Assert.Equal(1, counter.Created);
            Assert.Equal(1, counter.Disposed);
        }

        /// <summary>
        /// The [TestMethod] mark is what lets Get succeed here. NoInlining keeps the JIT from
        /// folding this method into its caller.
        /// </summary>
        [TestMethod]
        [MethodImpl(MethodImplOptions.NoInlining)]
        int[] MarkedMethod(TestMethodLifeTime lifeTime)
        {
            return new[] { lifeTime.Get<int>(), lifeTime.Get<int>() };
        }

        [Fact]
        public void TestMethodLifeTimeGivesTheNextMarkedMethodItsOwnCopy()
        {
            var counter = new Counter();
            var lifeTime = new TestMethodLifeTime();
            lifeTime.Keep(counter);
            Assert.Equal(new[] { 1, 1 }, MarkedMethod(lifeTime));
            // Entering a second marked method disposes the first resource and creates another. So
            // Get returns 2 and Disposed is 1.
            Assert.Equal(2, OtherMarkedMethod(lifeTime));
            Assert.Equal(1, counter.Disposed);
        }

        [TestMethod]
        [MethodImpl(MethodImplOptions.NoInlining)]
        int OtherMarkedMethod(TestMethodLifeTime lifeTime)
        {
            return lifeTime.Get<int>();
        }
    }
}
