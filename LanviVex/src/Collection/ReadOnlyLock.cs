/*
 * Calls Locks.GetReadOnlyLock on the shared lock in the constructor and Locks.ReleaseReadOnlyLock
 * in Dispose, so a using block pairs the two calls; each instance must be disposed exactly once to
 * keep them paired.
 */
using System.Threading;

namespace LanviVex.Collection
{
    /// <summary>
    /// A lock that can be used for read only purposes
    /// </summary>
    public class ReadOnlyLock : BaseLock
    {
        /// <summary>
        /// Creates a read only lock
        /// </summary>
        /// <param name="locks">The underlying locks</param>
        public ReadOnlyLock(ReaderWriterLockSlim locks)
            : base(locks)
        {
            Locks.GetReadOnlyLock(_Locks);
        }

        /// <summary>
        /// <see cref="LanviVex.Collection.BaseLock.Dispose" />
        /// </summary>
        public override void Dispose()
        {
            Locks.ReleaseReadOnlyLock(_Locks);
        }
    }
}
