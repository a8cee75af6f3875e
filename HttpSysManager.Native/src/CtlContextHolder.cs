/*
 * Holds a CTLContext that may be null so it can sit in a using block; get returns that same
 * context, and Dispose disposes it only when one was given.
 */
using System;

namespace HttpSysManager.Native
{
    /// <summary>
    /// Holds a CTLContext, if any, and disposes it
    /// </summary>
    public class CtlContextHolder : IDisposable
    {
        private readonly CTLContext _Context;

        public CtlContextHolder(CTLContext context)
        {
            _Context = context;
        }

        public CTLContext get()
        {
            return _Context;
        }

        public void Dispose()
        {
            if (_Context != null)
            {
                _Context.Dispose();
            }
        }
    }
}
