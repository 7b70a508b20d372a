using System.Collections.Concurrent;
using Weltetor.Wildcat.Domain.Abstractions.Services.Locking;

namespace Weltetor.Wildcat.Domain.Services.Locking;

/// <summary>
/// Successful when it could register itself as the holder of its id.
/// </summary>
public class InProcessLock : ILock
{
    private readonly ConcurrentDictionary<Guid, InProcessLock> _locks;
    private readonly Guid _id;

    public InProcessLock(ConcurrentDictionary<Guid, InProcessLock> locks, Guid id)
    {
        _locks = locks;
        _id = id;
        Successful = locks.TryAdd(id, this);
    }

    public bool Successful { get; }

    /// <summary>
    /// Frees the id only while this lock holds it, so an unsuccessful lock frees nothing.
    /// </summary>
    public void Dispose()
    {
        _locks.TryRemove(new KeyValuePair<Guid, InProcessLock>(_id, this));
    }
}
