using System.Threading;

namespace LanviVex.Collection
{
    /// <summary>
    /// Enters and exits the modes of a reader writer lock for the lock wrappers
    /// </summary>
    public static class Locks
    {
        /// <summary>
        /// Enters the lock in upgradeable read mode, so that the reader may write later on
        /// </summary>
        public static void GetReadLock(ReaderWriterLockSlim locks)
        {
            locks.EnterUpgradeableReadLock();
        }

        /// <summary>
        /// Exits the upgradeable read mode
        /// </summary>
        public static void ReleaseReadLock(ReaderWriterLockSlim locks)
        {
            locks.ExitUpgradeableReadLock();
        }

        /// <summary>
        /// Enters the lock in read mode
        /// </summary>
        public static void GetReadOnlyLock(ReaderWriterLockSlim locks)
        {
            locks.EnterReadLock();
        }

        /// <summary>
        /// Exits the read mode
        /// </summary>
        public static void ReleaseReadOnlyLock(ReaderWriterLockSlim locks)
        {
            locks.ExitReadLock();
        }

        /// <summary>
        /// Enters the lock in write mode
        /// </summary>
        public static void GetWriteLock(ReaderWriterLockSlim locks)
        {
            locks.EnterWriteLock();
        }

        /// <summary>
        /// Exits the write mode
        /// </summary>
        public static void ReleaseWriteLock(ReaderWriterLockSlim locks)
        {
            locks.ExitWriteLock();
        }
    }
}
