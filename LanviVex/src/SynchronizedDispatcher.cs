namespace LanviVex
{
	/// <summary>
	/// Denotes an implementor that provides access to a synchronized Begin/Invoke
	/// </summary>
    public class SynchronizedDispatcher:IDispatcher
	{
		/// <summary>
		/// Calls the specified action immediately
		/// </summary>
		/// <param name="action">The action to perform</param>
        public void BeginInvoke(System.Action action)
		{
			//Evaluate on the current thread...
            action();
		}
	}
}
