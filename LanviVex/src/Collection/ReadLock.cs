/*
 * Calls Locks.GetReadLock on the shared lock in the constructor and Locks.ReleaseReadLock in
 * Dispose, so a using block pairs the two calls; each instance must be disposed exactly once to
 * keep them paired.
 */
using System.Threading;

namespace LanviVex.Collection
{
    /// <summary>
    /// A lock that can be used for reading purposes
    /// </summary>
    public class ReadLock : BaseLock
    {
        /// <summary>
        /// Creates a read lock
        /// </summary>
        /// <param name="locks">The underlying locks</param>
        public ReadLock(ReaderWriterLockSlim locks)
            : base(locks)
        {
            Locks.GetReadLock(_Locks);
        }

        /// <summary>
        /// <see cref="LanviVex.Collection.BaseLock.Dispose" />
        /// </summary>
        public override void Dispose()
        {
            Locks.ReleaseReadLock(_Locks);
        }
    }
}
