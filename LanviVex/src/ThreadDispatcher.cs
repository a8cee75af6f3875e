using System;
using System.Threading;
using System.Threading.Tasks;

namespace LanviVex
{
	/// <summary>An Implementation a single threaded background dispatcher</summary>
	public class ThreadDispatcher:IDispatcher,IDisposable
	{
		[NonSerialized]volatile Task _Task;
		private readonly Object _SyncRoot = new Object();

		/// <summary>
		/// Initializes a new instance of the <see cref="ThreadDispatcher"/> class.
		/// </summary>
		public ThreadDispatcher()
		{
			_Task = Task.Factory.StartNew(() => { });
		}

		/// <summary>
		/// Invokes the specified action on a background thread using a task.
		/// </summary>
		/// <param name="action">The action.</param>
        public void BeginInvoke(Action action)
		{
			lock (_SyncRoot)
			{
				_Task = _Task.ContinueWith(t => action()).ContinueWith(t =>
				{
					if (t.Exception != null && _ExceptionThrown != null)
					{
						_ExceptionThrown(t.Exception);
					}
				});
			}
		}

		private ExceptionRaisedHandler _ExceptionThrown;

		/// <summary>
		/// Fired when an exception is thrown by one of the invoked actions
		/// </summary>
		public event ExceptionRaisedHandler ExceptionThrown
		{
			add
			{
				ExceptionRaisedHandler raisedHandler;
				ExceptionRaisedHandler origRaisedHandler;

				do
				{
					origRaisedHandler = this._ExceptionThrown;	// fetch original value
					raisedHandler = (ExceptionRaisedHandler)Delegate.Combine(origRaisedHandler, value);	// calculate new value
				}
				while (Interlocked.CompareExchange<ExceptionRaisedHandler>(ref this._ExceptionThrown, raisedHandler, origRaisedHandler) != origRaisedHandler);
				return;
			}
			remove
			{
				ExceptionRaisedHandler raisedHandler;
				ExceptionRaisedHandler origRaisedHandler;

				do	// as above
				{
					origRaisedHandler = this._ExceptionThrown;
					raisedHandler = (ExceptionRaisedHandler)Delegate.Remove(origRaisedHandler, value);
				}
				while (Interlocked.CompareExchange<ExceptionRaisedHandler>(ref this._ExceptionThrown, raisedHandler, origRaisedHandler) != origRaisedHandler);
				return;
			}
		}

		public void Dispose()
		{
		}
	}
}
