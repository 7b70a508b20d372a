/*
 * Tries once to lock an id; the returned lock reports success.
 */
namespace Weltetor.Wildcat.Domain.Abstractions.Services.Locking;

public interface ILockManager
{
    Task<ILock> TryLockAsync(Guid id, CancellationToken cancellationToken);
}
