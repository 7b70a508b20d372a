/*
 * Exception carrying an error code, also written into its message, and optional extra data for
 * whoever catches it.
 */
namespace Weltetor.Wildcat.Domain.Abstractions.Exceptions;

public class BadRequestException : Exception
{
    public BadRequestException(string errorCode, object? additionalData)
        : base($"Bad request: {errorCode}")
    {
        ErrorCode = errorCode;
        AdditionalData = additionalData;
    }

    public string ErrorCode { get; }

    public object? AdditionalData { get; }
}
