using System.Collections.Concurrent;
using Weltetor.Wildcat.Domain.Abstractions.Services.Locking;

namespace Weltetor.Wildcat.Domain.Services.Locking;

/// <summary>
/// Locks held in this process only, keyed by id. One instance serves the whole process.
/// </summary>
public class LockManager : ILockManager
{
    private readonly ConcurrentDictionary<Guid, InProcessLock> _locks = new();

    /// <summary>
    /// Never waits: the lock is unsuccessful when another lock on the id is held.
    /// </summary>
    public Task<ILock> TryLockAsync(Guid id, CancellationToken cancellationToken)
    {
        return Task.FromResult<ILock>(new InProcessLock(_locks, id));
    }
}
