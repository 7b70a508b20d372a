/*
 * A lock attempt; Dispose frees it, and Successful says whether it was taken.
 */
namespace Weltetor.Wildcat.Domain.Abstractions.Services.Locking;

public interface ILock : IDisposable
{
    bool Successful { get; }
}
