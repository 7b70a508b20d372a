/*
 * Base class for scheduled jobs. Subclasses supply a JobId and Execute, and send failures to
 * HandleError, which logs each exception at a level chosen by its type and, by default, rethrows
 * it wrapped for Quartz.
 */
using Weltetor.Wildcat.Domain.Abstractions.Exceptions;
using Quartz;
using Serilog;

namespace Weltetor.Wildcat.Quartz;

public abstract class JobBase : IJob
{
    protected readonly ILogger _logger;

    public abstract Guid JobId { get; }

    public abstract Task Execute(IJobExecutionContext context);

    public JobBase(ILogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// The first matching test picks the log entry: cancellations, LockedException,
    /// BadRequestException and RequestException log as Warning with their details, and anything
    /// else logs as Error.
    /// </summary>
    protected void HandleError(IJobExecutionContext context, Exception ex, bool throwJobExecutionException = true )
    {
        if (ex is TaskCanceledException or OperationCanceledException)
        {
            _logger.Warning(ex, "{QuartzJob} was cancelled", context.JobDetail.Description);
        }
        else if (ex is LockedException locked)
        {
            _logger.Warning(ex, "{QuartzJob} got locked excetpion: {@LockedException}", context.JobDetail.Description, new { locked.ObjectId, locked.ObjectType, locked.Timeout }); 
        }
        else if (ex is BadRequestException bad)
        {
            _logger.Warning(ex, "{QuartzJob} got bad request excetpion: {@BadRequestException}", context.JobDetail.Description, new { ErrorCode = bad.ErrorCode, AdditionalData = bad.AdditionalData }); 
        }
        else if (ex is RequestException request)
        {
            _logger.Warning(ex, "{QuartzJob} got request ({ResponseCode}) excetpion: {@RequestException}", context.JobDetail.Description, request.ResponseCode, request.Data); 
        }
        else
        {
            _logger.Error(ex, "{QuartzJob} failed", context.JobDetail.Description);
        }

        // With the default true, the exception is rethrown wrapped with refireImmediately false,
        // so Quartz does not rerun the job at once.
        if( throwJobExecutionException)
        {
            throw new JobExecutionException(ex, refireImmediately: false);
        }
    }
}
