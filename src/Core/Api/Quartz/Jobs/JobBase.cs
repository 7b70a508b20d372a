/*
 * Base for scheduled jobs: subclasses implement Execute and pass caught exceptions to HandleError.
 * HandleError logs cancellations and LockedException as warnings, the latter with the lock's
 * object id, type and timeout, and logs anything else as an error. It then rethrows the exception
 * wrapped in a JobExecutionException.
 */
using Weltetor.Wildcat.Domain.Abstractions.Exceptions;
using Quartz;
using Serilog;
using System;
using System.Threading.Tasks;

namespace Weltetor.Wildcat.Core.Api.Quartz.Jobs
{
    public abstract class JobBase : IJob
    {
        protected readonly ILogger _logger;

        public JobBase(ILogger logger)
        {
            _logger = logger;
        }

        public abstract Task Execute(IJobExecutionContext context);

        protected void HandleError(IJobExecutionContext context, Exception ex)
        {
            if (ex is TaskCanceledException || ex is OperationCanceledException)
                _logger.Warning(ex, "{QuartzJob} was cancelled", context.JobDetail.Description);
            else if (ex is LockedException lockedEx)
                _logger.Warning(
                    ex, 
                    "{QuartzJob} got locked excetpion: {@LockedException}", 
                    context.JobDetail.Description, 
                    new { lockedEx.ObjectId, lockedEx.ObjectType, lockedEx.Timeout });
            else
                _logger.Error(ex, "{QuartzJob} failed", context.JobDetail.Description);

            // The false argument tells Quartz not to refire the job immediately, so the run ends
            // as failed.
            throw new JobExecutionException(ex, false);
        }
    }
}
