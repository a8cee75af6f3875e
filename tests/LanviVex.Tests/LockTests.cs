/*
 * Checks which ReaderWriterLockSlim mode each wrapper takes and that disposing releases it.
 * ReadLock takes the upgradeable read lock, ReadOnlyLock a plain read lock and WriteLock the write
 * lock. The last assert shows nothing stays held.
 */
using System.Threading;
using LanviVex.Collection;
using Xunit;

namespace LanviVex.Tests
{
    public class LockTests
    {
        [Fact]
        public void EachLockHoldsItsModeUntilDisposed()
        {
            var locks = new ReaderWriterLockSlim();
            using (new ReadLock(locks))
            {
                Assert.True(locks.IsUpgradeableReadLockHeld);
            }
            using (new ReadOnlyLock(locks))
            {
                Assert.True(locks.IsReadLockHeld);
            }
            using (new WriteLock(locks))
            {
                Assert.True(locks.IsWriteLockHeld);
            }
            Assert.False(locks.IsUpgradeableReadLockHeld || locks.IsReadLockHeld || locks.IsWriteLockHeld);
        }
    }
}
