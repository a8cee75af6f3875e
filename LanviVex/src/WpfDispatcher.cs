using System;
using System.Windows.Threading;

namespace LanviVex
{  
	/// <summary>Implementation of WPF Dispatcher</summary>
    public class WpfDispatcher:IDispatcher
	{
		private Dispatcher _disp;

		/// <summary>
		/// Initializes a new instance of the <see cref="WpfDispatcher"/> class.
		/// </summary>
		/// <param name="disp">The disp.</param>
		public WpfDispatcher(Dispatcher disp)
		{
			_disp = disp ?? Dispatcher.CurrentDispatcher;
			Priority = DispatcherPriority.Normal;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WpfDispatcher"/> class.
		/// </summary>
		public WpfDispatcher()
			: this(null)
		{
		}

		/// <summary>
		/// Gets or sets the priority.
		/// </summary>
		/// <value>The priority.</value>
		public DispatcherPriority Priority { get; set; }

		/// <summary>
		/// Invokes the specified action.
		/// </summary>
		/// <param name="action">The action.</param>
        public void BeginInvoke(System.Action action)
		{
			_disp.BeginInvoke(action, Priority, null);
		}
	}
}
