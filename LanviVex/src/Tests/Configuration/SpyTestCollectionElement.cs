/*
 * Configuration collection of spy elements that also acts as one composite spy. On first access it
 * resolves each element's type name, creates an instance for each spy interface the type
 * implements, and keeps separate lists of fixture spies and unit-test spies. Before calls go to
 * the spies in configuration order and After calls go in reverse order, so the first spy set up is
 * the last torn down.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.Linq;
using System.Collections.Generic;

namespace LanviVex.Tests.Configuration
{
    [ConfigurationCollection(typeof(SpyTestElement))]
    public class SpyTestCollectionElement : ConfigurationElementCollection, UnitTestSpy, FixtureSpy
    {
        List<UnitTestSpy> _UnitTestSpies;
        List<FixtureSpy> _FixtureSpies;

        protected override ConfigurationElement CreateNewElement()
        {
            return new SpyTestElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            SpyTestElement block = (SpyTestElement)element;
            return block.GetHashCode();
        }

        public IEnumerable<FixtureSpy> FixtureSpies
        {
            get 
            {
                // Both lists are loaded together, so the first access to either property fills
                // both.
                if (_FixtureSpies == null)
                    LoadSpies();

                return _FixtureSpies; 
            }
        }

        public IEnumerable<UnitTestSpy> UnitTestSpies
        {
            get 
            {
                if (_UnitTestSpies == null)
                    LoadSpies();

                return _UnitTestSpies; 
            }
        }

        private void LoadSpies()
        {
            _UnitTestSpies = new List<UnitTestSpy>();
            _FixtureSpies = new List<FixtureSpy>();
            Type type;
            foreach (SpyTestElement element in this)
            {
                type = Type.GetType(element.Type);
                // Type names that Type.GetType cannot resolve are skipped without error.
                if (type != null)
                {
                    // A type that implements both interfaces gets two separate instances, one in
                    // each list.
                    if (typeof(UnitTestSpy).IsAssignableFrom(type))
                    {
                        // The instance is created by full name through the type's own assembly,
                        // which requires a public parameterless constructor.
                        _UnitTestSpies.Add((UnitTestSpy)type.Assembly.CreateInstance(type.FullName));
                    }
                    if (typeof(FixtureSpy).IsAssignableFrom(type))
                    {
                        _FixtureSpies.Add((FixtureSpy)type.Assembly.CreateInstance(type.FullName));
                    }
                }
            }
        }

        public void BeforeFixture(Type fixture)
        {
            foreach(FixtureSpy spy in FixtureSpies)
            {
                spy.BeforeFixture(fixture);
            }
        }

        public void AfterFixture(Type fixture)
        {
           // LINQ Reverse yields a reversed sequence and leaves the stored list unchanged.
           IEnumerable<FixtureSpy> reversed = FixtureSpies.Reverse();
            foreach (FixtureSpy spy in reversed)
            {
                spy.AfterFixture(fixture);
            }
        }

        public void BeforeTest(MethodInfo meth)
        {
            foreach (UnitTestSpy spy in UnitTestSpies)
            {
                spy.BeforeTest(meth);
            }
        }

        public void AfterTest(MethodInfo meth)
        {
            IEnumerable<UnitTestSpy> reversed = UnitTestSpies.Reverse();
            foreach (UnitTestSpy spy in reversed)
            {
                spy.AfterTest(meth);
            }
        }
    }
}
