using System;

namespace LanviVex
{
    /// <summary>
    /// Denotes an implementor that runs actions, now or later, on a thread of its own choice
    /// </summary>
    public interface IDispatcher
    {
        /// <summary>
        /// Runs the specified action
        /// </summary>
        void BeginInvoke(Action action);
    }

    /// <summary>
    /// A dispatcher bound to an object that its actions receive
    /// </summary>
    public interface IDispatcher<T>
    {
        /// <summary>
        /// Runs the specified action on the bound object
        /// </summary>
        void BeginInvoke(Action<T> action);

        /// <summary>
        /// Runs the specified action
        /// </summary>
        void BeginInvoke(Action action);
    }

    /// <summary>
    /// Handles an exception raised by a dispatched action
    /// </summary>
    public delegate void ExceptionRaisedHandler(Exception exception);
}
