/*
 * Exercises small core utilities, one test per feature. The features are lazily created extensions
 * on ExtensibleObjectBase, property-change notification with dependencies, null checks through
 * expressions, flag enum helpers, chained string replacement, stream-to-bytes copying and
 * data-contract serialization. The nested types are inputs shaped to hit particular cases, such as
 * an extension whose constructor takes its owner and one with no usable constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using LanviVex.Utils;
using Xunit;

namespace LanviVex.Tests
{
    public class CoreTests
    {
        public class Extended : ExtensibleObjectBase
        {
        }

        /// <summary>
        /// Its constructor takes the extended object, so GetExtension must pass obj in; the test
        /// checks that Owner is that same instance.
        /// </summary>
        public class WithOwner
        {
            public WithOwner(Extended owner)
            {
                Owner = owner;
            }

            public Extended Owner { get; private set; }
        }

        public class Plain
        {
        }

        /// <summary>
        /// Has only an int constructor, neither parameterless nor taking the owner, so creating it
        /// as an extension is expected to throw ExtensionCreationException.
        /// </summary>
        public class Impossible
        {
            public Impossible(int value)
            {
            }
        }

        [Fact]
        public void GetExtensionCreatesOnceWithTheExtendedObjectOrParameterless()
        {
            var obj = new Extended();
            var withOwner = obj.GetExtension<WithOwner>();
            Assert.Same(obj, withOwner.Owner);
            // A second call must return the cached instance rather than build a new one.
            Assert.Same(withOwner, obj.GetExtension<WithOwner>());
            Assert.Same(obj.GetExtension<Plain>(), obj.GetExtension<Plain>());
            Assert.Throws<ExtensionCreationException>(() => obj.GetExtension<Impossible>());
        }

        class Model : NotifyPropertyChangedBase
        {
            public int P { get; set; }
            public int Q { get; set; }

            public Model()
            {
                // Makes Q depend on P: raising P must also raise Q, even though Q's setter never
                // runs.
                AddDependency(() => P, () => Q);
            }

            public void RaiseP()
            {
                // The property name comes from the lambda expression, not from a string literal.
                OnPropertyChanged(() => P);
            }
        }

        [Fact]
        public void OnPropertyChangedNamesThePropertyAndRaisesItsDependency()
        {
            var model = new Model();
            var names = new List<string>();
            model.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            model.RaiseP();
            // Sorted because the test does not fix the order in which P and its dependent Q are
            // raised.
            names.Sort();
            Assert.Equal(new[] { "P", "Q" }, names);
        }

        [Fact]
        public void CheckIsNotNullNamesTheArgument()
        {
            string argument = null;
            // The lambda captures a local, so the expression's member name "argument" becomes
            // ParamName. Once the local holds a value, the same call must not throw.
            var ex = Assert.Throws<ArgumentNullException>(() => ((Expression<Func<string>>)(() => argument)).CheckIsNotNull());
            Assert.Equal("argument", ex.ParamName);
            argument = "set";
            ((Expression<Func<string>>)(() => argument)).CheckIsNotNull();
        }

        [Flags]
        enum Rights
        {
            Read = 1,
            Write = 2,
            Delete = 4
        }

        [Fact]
        public void EnumExtensionsAppendRemoveAndHasFlags()
        {
            // Example: Read (1) appended with Write (2) gives 3. Has(Delete = 4) is false.
            // Removing Write brings 3 back to 1.
            Rights rights = Rights.Read.Append(Rights.Write);
            Assert.Equal(Rights.Read | Rights.Write, rights);
            Assert.True(rights.Has(Rights.Write));
            Assert.False(rights.Has(Rights.Delete));
            Assert.Equal(Rights.Read, rights.Remove(Rights.Write));
        }

        [Fact]
        public void ReplaceManyAppliesPairsInOrder()
        {
            // Pairs apply in order to the running result: "ab" becomes "bb" after a→b, then "cc"
            // after b→c, not "bc" as a simultaneous swap would give.
            Assert.Equal("cc", "ab".ReplaceMany(new[] { "a", "b" }, new[] { "b", "c" }));
        }

        [Fact]
        public void ToBytesReadsLongStreamsThenRewindsOrCloses()
        {
            // 10000 bytes is more than one small read returns. Random(1) makes the data the same
            // on every run.
            var data = new byte[10000];
            new Random(1).NextBytes(data);
            var stream = new MemoryStream(data);
            // Even starting at 100, the whole stream comes back, so ToBytes reads from the start.
            // Afterwards the position is back at 100.
            stream.Position = 100;
            Assert.Equal(data, stream.ToBytes());
            Assert.Equal(100, stream.Position);

            // With EndBehavior.Close the stream is closed after the copy, which a MemoryStream
            // shows as CanRead false.
            Assert.Equal(data, stream.ToBytes(EndBehavior.Close));
            Assert.False(stream.CanRead);
        }

        [DataContract]
        public class Item
        {
            [DataMember]
            public string Name { get; set; }
        }

        [Fact]
        public void SerializerRoundTrips()
        {
            // Serialize produces text that Deserialize turns back into an Item; only the
            // DataMember Name travels.
            var text = new Item { Name = "one" }.Serialize();
            Assert.Equal("one", text.Deserialize<Item>().Name);
        }
    }
}
