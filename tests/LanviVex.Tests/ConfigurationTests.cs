/*
 * Checks two configuration-driven helpers: building entity connection strings from arguments or
 * from a named config entry, and running the spies listed in the zalvitecTest config section.
 * BothSpy and TestOnlySpy each add a tagged line to the static Calls list for every hook they
 * receive. The spy test compares that recorded sequence with the expected order. It clears Calls
 * first and holds a lock on it while clearing, driving and checking.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.EntityClient;
using System.Reflection;
using LanviVex.Tests.Configuration;
using Xunit;

namespace LanviVex.Tests
{
    /// <summary>
    /// Implements both spy interfaces, so it takes part in fixture hooks and test hooks. Its lines
    /// start with "both" so the assertion can tell them from TestOnlySpy's.
    /// </summary>
    public class BothSpy : UnitTestSpy, FixtureSpy
    {
        public void BeforeTest(MethodInfo meth) { ConfigurationTests.Calls.Add("both before " + meth.Name); }
        public void AfterTest(MethodInfo meth) { ConfigurationTests.Calls.Add("both after " + meth.Name); }
        public void BeforeFixture(Type fixture) { ConfigurationTests.Calls.Add("both before " + fixture.Name); }
        public void AfterFixture(Type fixture) { ConfigurationTests.Calls.Add("both after " + fixture.Name); }
    }

    /// <summary>
    /// Implements only the per-test hooks, so no "test" line is expected around the fixture calls.
    /// </summary>
    public class TestOnlySpy : UnitTestSpy
    {
        public void BeforeTest(MethodInfo meth) { ConfigurationTests.Calls.Add("test before " + meth.Name); }
        public void AfterTest(MethodInfo meth) { ConfigurationTests.Calls.Add("test after " + meth.Name); }
    }

    public class ConfigurationTests
    {
        /// <summary>
        /// Static because the test never constructs the spies. It only reaches them through the
        /// config section, so the spies need a fixed place to write to.
        /// </summary>
        public static readonly List<string> Calls = new List<string>();

        /// <summary>
        /// An empty type whose assembly supplies the metadata resource path. It also serves as the
        /// fixture type whose Name the spies record.
        /// </summary>
        class Context
        {
        }

        [Fact]
        public void EntityConnectionStringsFromArgumentsAndConfig()
        {
            // Only a provider connection string and a model name are passed. The test expects the
            // SqlClient provider to be filled in and the metadata to point at Model resources in
            // Context's assembly.
            var builder = new EntityConnectionStringBuilder(EntityHelper.CreateEntityConnectionString<Context>("Data Source=db", "Model"));
            Assert.Equal("System.Data.SqlClient", builder.Provider);
            Assert.Equal("Data Source=db", builder.ProviderConnectionString);
            // Uses StartsWith because the metadata lists several resources separated by '|'. Only
            // the first, the .csdl, is checked.
            Assert.StartsWith("res://" + typeof(Context).Assembly.FullName + "/Model.csdl|", builder.Metadata);

            // "Entities" must be a connection string in the test project's config file. A name
            // with no entry throws InvalidOperationException.
            builder = new EntityConnectionStringBuilder(EntityHelper.CreateEntityConnectionStringFromConfig<Context>("Entities", "Model"));
            Assert.Equal("Data Source=localhost;Initial Catalog=Model", builder.ProviderConnectionString);
            Assert.Throws<InvalidOperationException>(() => EntityHelper.CreateEntityConnectionStringFromConfig<Context>("Unknown", "Model"));
        }

        [Fact]
        public void SpiesRunInConfiguredOrderAndAfterInReverse()
        {
            var spies = ((ZalvitecTestSection)ConfigurationManager.GetSection("zalvitecTest")).Spies;
            var method = typeof(ConfigurationTests).GetMethod("SpiesRunInConfiguredOrderAndAfterInReverse");
            lock (Calls)
            {
                Calls.Clear();
                // Expected: before-hooks run in configured order (BothSpy, then TestOnlySpy) and
                // after-hooks run in reverse. TestOnlySpy is absent from the fixture hooks because
                // it lacks FixtureSpy.
                spies.BeforeFixture(typeof(Context));
                spies.BeforeTest(method);
                spies.AfterTest(method);
                spies.AfterFixture(typeof(Context));
                Assert.Equal(new[]
                {
                    "both before Context",
                    "both before " + method.Name, "test before " + method.Name,
                    "test after " + method.Name, "both after " + method.Name,
                    "both after Context"
                }, Calls);
            }
        }
    }
}
