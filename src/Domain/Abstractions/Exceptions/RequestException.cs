/*
 * Exception for a failed request, keeping its numeric response code and showing it in the message.
 */
namespace Weltetor.Wildcat.Domain.Abstractions.Exceptions;

public class RequestException : Exception
{
    public RequestException(int responseCode)
        : base($"Request failed with response code {responseCode}")
    {
        ResponseCode = responseCode;
    }

    public int ResponseCode { get; }
}
