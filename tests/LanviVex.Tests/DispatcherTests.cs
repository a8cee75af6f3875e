/*
 * Tests two IDispatcher implementations. ThreadDispatcher runs queued actions on another thread,
 * in queue order. It hands a failing action's exception to ExceptionThrown, wrapped in an
 * AggregateException, and keeps running later actions. SynchronizedDispatcher runs each action on
 * the calling thread before BeginInvoke returns. That is why the Attach and Cast checks can read
 * their results right after the call.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace LanviVex.Tests
{
    public class DispatcherTests
    {
        [Fact]
        public void ThreadDispatcherRunsInOrderOffThreadAndReportsFailures()
        {
            var dispatcher = new ThreadDispatcher();
            var order = new List<int>();
            var threads = new List<int>();
            Exception reported = null;
            dispatcher.ExceptionThrown += e => reported = e;
            var done = new ManualResetEventSlim();

            dispatcher.BeginInvoke(() => { order.Add(1); threads.Add(Thread.CurrentThread.ManagedThreadId); });
            dispatcher.BeginInvoke(() => { throw new InvalidOperationException("boom"); });
            // Only the last action sets the event; since actions run in order, the earlier ones,
            // the throwing one included, have run when Wait returns.
            dispatcher.BeginInvoke(() => { order.Add(2); done.Set(); });

            Assert.True(done.Wait(5000));
            Assert.Equal(new[] { 1, 2 }, order);
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, threads[0]);
            // The failure reaches handlers as an AggregateException whose inner exception is the
            // one thrown.
            Assert.IsType<InvalidOperationException>(((AggregateException)reported).InnerException);

            var lastReported = new ManualResetEventSlim();
            dispatcher.ExceptionThrown += e => lastReported.Set();
            // A throw in the last queued action must still be reported. A second handler sets an
            // event because no later action follows to wait on.
            dispatcher.BeginInvoke(() => { throw new ArgumentException("last"); });
            Assert.True(lastReported.Wait(5000));
        }

        [Fact]
        public void SynchronizedDispatcherAttachAndCast()
        {
            IDispatcher dispatcher = new SynchronizedDispatcher();
            var ran = false;
            dispatcher.BeginInvoke(() => ran = true);
            Assert.True(ran);

            var list = new List<int>();
            List<int> seen = null;
            // Attach binds a value so each later action receives it as its argument.
            dispatcher.Attach(list).BeginInvoke(l => seen = l);
            Assert.Same(list, seen);

            var created = 0;
            // The factory runs only on first use and its result is reused. Two BeginInvoke calls
            // cause one creation, and the second call sees the item the first added.
            var lazy = dispatcher.Attach(() => { created++; return new List<int>(); });
            Assert.Equal(0, created);
            lazy.BeginInvoke(l => l.Add(1));
            lazy.BeginInvoke(l => seen = l);
            Assert.Equal(1, created);
            Assert.Equal(new[] { 1 }, seen);

            IEnumerable<int> cast = null;
            // Cast exposes the same attached object under a wider type; the test checks identity,
            // so no copy is made.
            lazy.Cast<List<int>, IEnumerable<int>>().BeginInvoke(e => cast = e);
            Assert.Same(seen, cast);
        }
    }
}
