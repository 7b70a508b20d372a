/*
 * Traces one LockManager through taking, refusing and freeing locks on the same id and on another
 * id.
 */
using Weltetor.Wildcat.Domain.Services.Locking;

namespace Weltetor.Wildcat.Tests;

public class LockManagerTests
{
    [Fact]
    public async Task A_held_id_cannot_be_locked_until_its_lock_is_disposed()
    {
        var lockManager = new LockManager();
        var id = Guid.NewGuid();

        var first = await lockManager.TryLockAsync(id, CancellationToken.None);
        var second = await lockManager.TryLockAsync(id, CancellationToken.None);
        var other = await lockManager.TryLockAsync(Guid.NewGuid(), CancellationToken.None);
        // Disposing the unsuccessful lock must not free the id that the first lock holds, so
        // afterFailedDispose still fails.
        second.Dispose();
        var afterFailedDispose = await lockManager.TryLockAsync(id, CancellationToken.None);
        first.Dispose();
        // The id can be locked again only after its holder is disposed.
        var afterRelease = await lockManager.TryLockAsync(id, CancellationToken.None);

        Assert.True(first.Successful);
        Assert.False(second.Successful);
        Assert.True(other.Successful);
        Assert.False(afterFailedDispose.Successful);
        Assert.True(afterRelease.Successful);
    }
}
