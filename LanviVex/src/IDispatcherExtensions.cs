using System;

namespace LanviVex
{
   /// <summary>Extension methods for IDispatcher</summary>
    public static class IDispatcherExtensions
    {
        /// <summary>
        /// Attaches the specified object to the current IDispatcher.
        /// </summary>
        /// <typeparam name="Destination">The type of the destination.</typeparam>
        /// <param name="dispatcher">The current dispatcher.</param>
        /// <param name="obj">The object to attach.</param>
        /// <returns>A dispatcher to the attached object</returns>
        public static IDispatcher<Destination> Attach<Destination>(this IDispatcher dispatcher, Destination obj)
        {
            return DispatcherBinder.BindToDispatcher<Destination>(obj, dispatcher);
        }

        /// <summary>
        /// Attaches the specified creation function to the current IDispatcher.
        /// </summary>
        /// <typeparam name="Destination">The type of the destination.</typeparam>
        /// <param name="dispatcher">The current dispatcher.</param>
        /// <param name="createFunction">The creation function.</param>
        /// <returns>A dispatcher to the object that is going to be created</returns>
        public static IDispatcher<Destination> Attach<Destination>(this IDispatcher dispatcher, Func<Destination> createFunction)
        {
            return DispatcherBinder.BindToDispatcher<Destination>(createFunction, dispatcher);
        }

        /// <summary>
        /// Casts this dispatcher to another type.
        /// </summary>
        /// <typeparam name="Source">The type of the current dispatcher.</typeparam>
        /// <typeparam name="Destination">The type of the new dispatcher.</typeparam>
        /// <param name="currentDispatcher">The current dispatcher.</param>
        /// <returns>A new dispatcher based on this dispatcher.</returns>
        public static IDispatcher<Destination> Cast<Source, Destination>(this IDispatcher<Source> currentDispatcher)
            where Source : Destination
        {
            return new CastDispatcher<Destination, Source>(currentDispatcher);
        }

        private class CastDispatcher<T, U> : IDispatcher<T> where U : T
        {
            private IDispatcher<U> _ToConvert;

            public CastDispatcher(IDispatcher<U> toConvert)
            {
                _ToConvert = toConvert;
            }

            public void BeginInvoke(Action<T> action)
            {
                _ToConvert.BeginInvoke((U obj) => action(obj));
            }

            public void BeginInvoke(Action action)
            {
                _ToConvert.BeginInvoke(action);
            }
        }
    }
}
