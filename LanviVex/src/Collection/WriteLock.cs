/*
 * Calls Locks.GetWriteLock on the shared lock in the constructor and Locks.ReleaseWriteLock in
 * Dispose, so a using block pairs the two calls; each instance must be disposed exactly once to
 * keep them paired.
 */
using System.Threading;

namespace LanviVex.Collection
{
    /// <summary>
    /// A lock that can be used for write purposes
    /// </summary>
    public class WriteLock : BaseLock
    {
        /// <summary>
        /// Creates a write lock
        /// </summary>
        /// <param name="locks">The underlying locks</param>
        public WriteLock(ReaderWriterLockSlim locks)
            : base(locks)
        {
            Locks.GetWriteLock(_Locks);
        }

        /// <summary>
        /// <see cref="LanviVex.Collection.BaseLock.Dispose" />
        /// </summary>
        public override void Dispose()
        {
            Locks.ReleaseWriteLock(_Locks);
        }
    }
}
