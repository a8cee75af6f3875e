using System;

namespace LanviVex
{
    /// <summary>This class is responsible for binding a dispatcher to an object to make sure the object gets created on the background thread.</summary>
        public static class DispatcherBinder
    {
        /// <summary>
        /// Binds an instanciate object to a dispatcher
        /// </summary>
        public static IDispatcher<T> BindToDispatcher<T>(T obj, IDispatcher disp)
        {
            return new InnerDispatcherWrapper<T>(obj, disp);
        }

        /// <summary>
		/// Binds a method allowing the lazy initiation of an object to a dispatcher
		/// </summary>
        public static IDispatcher<T> BindToDispatcher<T>(Func<T> creation, IDispatcher disp)
        {
            return new InnerDispatcherWrapper<T>(creation, disp);
        }

		private class InnerDispatcherWrapper<T>:IDispatcher<T>
		{
            private T _Obj;
            private readonly IDispatcher _Disp;
            private Func<T> _Creation;
            private readonly Object _SyncRoot = new Object();

            public InnerDispatcherWrapper(T obj, IDispatcher disp)
            {
                _Disp = disp;
                _Obj = obj;
            }

            public InnerDispatcherWrapper(Func<T> creation, IDispatcher disp)
            {
                _Disp = disp;
                _Creation = creation;
            }

			public void BeginInvoke(Action<T> action)
			{
				_Disp.BeginInvoke(()=>
				{
                    if (_Obj == null)
                    {
                        lock (_SyncRoot)
                        {
                            if (_Obj == null)
                            {
                                _Obj = _Creation();
                            }
                        }
                    }

					action(_Obj);
				});
			}

			public void BeginInvoke(System.Action action)
			{
				_Disp.BeginInvoke(action);
			}
		}

	}
}
