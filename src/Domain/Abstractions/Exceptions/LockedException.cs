/*
 * Exception naming the object, by type and id, whose lock is held when a run tries to take it.
 */
namespace Weltetor.Wildcat.Domain.Abstractions.Exceptions;

public class LockedException : Exception
{
    public LockedException(Guid objectId, Type objectType)
        : base($"{objectType.Name} {objectId} is locked")
    {
        ObjectId = objectId;
        ObjectType = objectType;
    }

    public Guid ObjectId { get; }

    public Type ObjectType { get; }

    public TimeSpan? Timeout { get; }
}
