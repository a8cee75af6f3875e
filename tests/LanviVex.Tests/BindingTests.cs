/*
 * Exercises the LanviVex.Utils binding helpers against Source, whose setters raise PropertyChanged
 * with their own name and whose IsListened shows whether any handler is still attached. The tests
 * cover strong and weak subscriptions, weak listeners that drop collected targets, Binder
 * templates changed while live, once-only Subscribe and Dispose, paired and child binders,
 * collection mirroring and extension repositories shared with a parent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using LanviVex.Utils;
using Xunit;

namespace LanviVex.Tests
{
    public class Source : INotifyPropertyChanged
    {
        private int _P;
        private int _Q;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsListened
        {
            get { return PropertyChanged != null; }
        }

        public int P
        {
            get { return _P; }
            set { _P = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("P")); }
        }

        public int Q
        {
            get { return _Q; }
            set { _Q = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Q")); }
        }
    }

    public class BindingTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SubscribeReportsNewAndOldValuesUntilTheLastHandlerLeaves(bool isWeak)
        {
            var source = new Source();
            var subscription = source.Subscribe(() => source.P, isWeak);
            var seen = new List<string>();
            SubscriptionEventHandler<int> handler = (s, newValue, oldValue) => seen.Add(newValue + "<" + oldValue);
            subscription.PropertyChanged += handler;
            source.P = 1;
            source.Q = 7;
            source.P = 2;
            // The first report's old value is 0, the field's default, and setting Q adds nothing
            // since the subscription follows P only.
            Assert.Equal(new[] { "1<0", "2<1" }, seen);

            subscription.PropertyChanged -= handler;
            // Removing the only handler is expected to detach the subscription from the source in
            // both modes, so later changes reach no one.
            Assert.False(source.IsListened);
            source.P = 3;
            Assert.Equal(2, seen.Count);
        }

        class PropertyListener : IPropertyChangedListener, ICollectionChangedListener
        {
            public int Calls;

            public void SourcePropertyChanged(object sender, PropertyChangedEventArgs args)
            {
                Calls++;
            }

            public void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                Calls++;
            }
        }

        /// <summary>
        /// Builds the object on a separate thread so no local of the calling test refers to any
        /// PropertyListener made inside; only the returned wrapper stays reachable.
        /// </summary>
        static T OnOtherThread<T>(Func<T> create)
        {
            T result = default(T);
            var thread = new Thread(() => result = create());
            thread.Start();
            thread.Join();
            return result;
        }

        static void Collect()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        [Fact]
        public void WeakListenersForwardThenLetGoOfCollectedListeners()
        {
            var source = new Source();
            var collection = new ObservableCollection<int>();
            var listener = new PropertyListener();
            var weakProperty = new WeakPropertyChangedListener(source, listener);
            var weakCollection = new WeakCollectionChangedListener(collection, listener);
            source.P = 1;
            collection.Add(1);
            Assert.Equal(2, listener.Calls);
            weakCollection.Disconnect();
            collection.Add(2);
            Assert.Equal(2, listener.Calls);
            Assert.Null(weakCollection.Source);
            weakProperty.Disconnect();

            var lost = OnOtherThread(() => new WeakPropertyChangedListener(source, new PropertyListener()));
            var lostCollection = OnOtherThread(() => new WeakCollectionChangedListener(collection, new PropertyListener()));
            // After collection and one more event on each source, the wrappers are expected to
            // have let go; IsListened is false only if the lost wrapper detached too, since
            // weakProperty was disconnected already.
            Collect();
            source.P = 2;
            collection.Add(3);
            Assert.Null(lost.Source);
            Assert.Null(lostCollection.Source);
            Assert.False(source.IsListened);
        }

        [Fact]
        public void BinderFollowsItsTemplatesUntilDisposed()
        {
            var source = new Source { P = 4 };
            var seen = new List<string>();
            var binder = new Binder<Source>();
            var onP = new PropertyChangedTemplate<Source, int>(s => s.P).Do(a => seen.Add("P" + a.NewValue + "<" + a.OldValue));
            binder.ListenerTemplates.Add(onP);
            var bind = binder.Listen(source);
            // Listen alone does not subscribe; Subscribe reports the current value at once as
            // P4<0, then the change to 5 as P5<4.
            Assert.False(bind.HasSubscribed);
            bind.Subscribe();
            source.P = 5;
            Assert.Equal(new[] { "P4<0", "P5<4" }, seen);

            // Templates changed on a live binder apply to its subscription: the new Q template
            // reports Q0 at once, and removing onP makes setting P to 6 report nothing.
            binder.ListenerTemplates.Add(new PropertyChangedTemplate<Source, int>(s => s.Q).Do(a => seen.Add("Q" + a.NewValue)));
            binder.ListenerTemplates.Remove(onP);
            source.P = 6;
            source.Q = 1;
            Assert.Equal(new[] { "P4<0", "P5<4", "Q0", "Q1" }, seen);

            bind.Dispose();
            source.Q = 2;
            Assert.Equal(4, seen.Count);
            Assert.False(source.IsListened);
        }

        [Fact]
        public void SubscriptionSubscribesAndDisposesOnce()
        {
            var bind = new Binder<Source>().Listen(new Source());
            bind.Subscribe();
            // Subscribe and Dispose each work once; repeating either throws
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => bind.Subscribe());
            bind.Dispose();
            Assert.True(bind.IsDisposed);
            Assert.Throws<InvalidOperationException>(() => bind.Dispose());
        }

        [Fact]
        public void PairBinderHandsTheTargetToTheActions()
        {
            var source = new Source();
            var target = new List<int>();
            var binder = new Binder<Source, List<int>>();
            // The template names the property by string, and the action reaches the paired list
            // through a.Subscription.Target; the 0 comes from the report made at Subscribe.
            binder.ListenerTemplates.Add(new PropertyChangedTemplate<Source, List<int>, int>("P").Do(a => a.Subscription.Target.Add(a.NewValue)));
            binder.Listen(source, target).Subscribe();
            source.P = 3;
            Assert.Equal(new[] { 0, 3 }, target);
        }

        [Fact]
        public void ChildBinderFollowsItsParentSubscription()
        {
            var parent = new Source();
            var child = new Source();
            var seen = new List<int>();
            var parentSubscription = new PropertyChangedTemplate<Source, int>(s => s.P).Listen(parent);
            var childBinder = parentSubscription.CreateChildBinder(child);
            childBinder.ListenerTemplates.Add(new PropertyChangedTemplate<Source, int>(s => s.P).Do(a => seen.Add(a.NewValue)));
            // The child binder stays idle while its parent subscription is not subscribed.
            child.P = 1;
            Assert.Empty(seen);

            parentSubscription.Subscribe();
            child.P = 2;
            parentSubscription.Dispose();
            child.P = 3;
            // The 1 is the child's current value, reported when the parent subscribes; the 3 comes
            // after the parent's disposal and is not seen.
            Assert.Equal(new[] { 1, 2 }, seen);
        }

        [Fact]
        public void CollectionBindingMirrorsTheSourceUntilUnbound()
        {
            var source = new ObservableCollection<int> { 1, 2 };
            var target = new List<string>();
            var removed = new List<string>();
            // Bind fills the target with the mapped items already in the source; the second
            // argument of OnRemove is the removed target item.
            var binding = source.SourceOf(target).OnAdd(i => "#" + i).OnRemove((s, t) => removed.Add(t)).Bind();
            Assert.Equal(new[] { "#1", "#2" }, target);

            source.Add(3);
            source.Remove(1);
            Assert.Equal(new[] { "#2", "#3" }, target);
            Assert.Equal(new[] { "#1" }, removed);
            source.Insert(0, 5);
            Assert.Equal(new[] { "#5", "#2", "#3" }, target);
            source.Move(0, 2);
            Assert.Equal(new[] { "#2", "#3", "#5" }, target);

            source.Clear();
            Assert.Empty(target);
            source.Add(4);
            Assert.Equal(new[] { "#4" }, target);

            binding.UnBind();
            Assert.Empty(target);
            // Counting the entries, the Move is expected to report #5 to OnRemove once, besides
            // the three items Clear takes out and the #4 that UnBind removes.
            Assert.Equal(new[] { "#1", "#5", "#5", "#2", "#3", "#4" }, removed);
            var again = new List<string>().TargetOf(source).OnAdd(i => "#" + i).Bind();
            // A binding built from the target side also binds only once.
            Assert.Throws<InvalidOperationException>(() => again.Bind());
        }

        [Fact]
        public void ScopedExtensionsPropagateUpAndLookUpThroughParents()
        {
            var parent = new ScopedExtensionRepository();
            parent.SetExtension(1.5);
            var child = new ScopedExtensionRepository(parent);
            child.SetExtension("text");
            child.SetExtension(2.5);
            parent.SetExtension(7);

            // A value set on the child is also seen by the parent when the parent has none of that
            // type, but the parent keeps its own 1.5 when the child sets 2.5.
            Assert.Equal("text", parent.GetExtension<string>());
            Assert.Equal(1.5, parent.GetExtension<double>());
            Assert.Equal(2.5, child.GetExtension<double>());
            // Lookups climb to the parent, even for a value set there after the child was made,
            // and a type found nowhere throws KeyNotFoundException.
            Assert.Equal(7, child.GetExtension<int>());
            Assert.Throws<KeyNotFoundException>(() => child.GetExtension<Uri>());
        }
    }
}
