/*
 * Holds a caller-supplied ReaderWriterLockSlim for the ReadLock, ReadOnlyLock and WriteLock
 * wrappers, which call a Locks.Get method in their constructors and the matching Release in
 * Dispose; the lock object itself is never disposed here, so its owner keeps it.
 */
using System;
using System.Threading;

namespace LanviVex.Collection
{
    /// <summary>
    /// A lock
    /// </summary>
    public abstract class BaseLock : IDisposable
    {
        /// <summary>
        /// The locks
        /// </summary>
        protected ReaderWriterLockSlim _Locks;

        /// <summary>
        /// <see cref="System.IDisposable.Dispose" />
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        /// Creates a base lock
        /// </summary>
        /// <param name="locks">The underlying locks</param>
        public BaseLock(ReaderWriterLockSlim locks)
        {
            this._Locks = locks;
        }
    }
}
