/*
 * Test job whose run passes a given exception to JobBase.HandleError, which, depending on the
 * constructor flag, either throws a JobExecutionException or only logs.
 */
using Quartz;
using Serilog;
using Weltetor.Wildcat.Quartz;

namespace Weltetor.Wildcat.Tests;

/// <summary>
/// Hands its exception to JobBase.HandleError, as a job's catch block does.
/// </summary>
public class ThrowingJob : JobBase
{
    private readonly Exception _error;
    /// <summary>
    /// Passed straight to HandleError to choose between throwing and only logging.
    /// </summary>
    private readonly bool _throwJobExecutionException;

    public ThrowingJob(ILogger logger, Exception error, bool throwJobExecutionException) : base(logger)
    {
        _error = error;
        _throwJobExecutionException = throwJobExecutionException;
    }

    public override Guid JobId => Guid.Empty;

    public override Task Execute(IJobExecutionContext context)
    {
        HandleError(context, _error, _throwJobExecutionException);
        return Task.CompletedTask;
    }
}
