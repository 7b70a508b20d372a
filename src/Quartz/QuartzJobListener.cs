/*
 * Job listener that acts only after execution, writing one log entry per run at a level that
 * reflects the outcome.
 */
using Weltetor.Wildcat.Domain.Abstractions.Exceptions;
using Quartz;
using Serilog;
using Serilog.Events;

namespace Weltetor.Wildcat.Quartz;

public class QuartzJobListener : IJobListener
{
    private readonly ILogger _logger;

    public QuartzJobListener(ILogger logger)
    {
        _logger = logger;
    }

    public string Name => "QuartzJobListener";

    public Task JobExecutionVetoed(IJobExecutionContext context, CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }

    public Task JobToBeExecuted(IJobExecutionContext context, CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// A failed run logs as Error. A LockedException inner error, a run skipped because the lock
    /// was held, drops to Debug, and a cancellation drops to Warning. OperationCanceledException
    /// also matches TaskCanceledException.
    /// </summary>
    public Task JobWasExecuted(IJobExecutionContext context, JobExecutionException? jobException, CancellationToken cancellationToken = default)
    {
        if( jobException != null)
        {
            var level = LogEventLevel.Error;

            if (jobException.InnerException is LockedException)
            {
                level = LogEventLevel.Debug;
            }
            else if (jobException.InnerException is OperationCanceledException)
            {
                level = LogEventLevel.Warning;
            }

            _logger.Write(level, jobException, "Job {QuartzJob} was executed with error, run time {QuartzJobRunTime}",context.JobDetail.Description, context.JobRunTime);
        }
        else if (context.NextFireTimeUtc.HasValue)
        {
            var level = LogEventLevel.Verbose;

            // Warns when a run lasted until or past its next fire time. For example, a run fired
            // at 10:00 that takes 6 minutes, with the next fire at 10:05, ends at 10:06 >= 10:05
            // and logs as Warning.
            if( (context.FireTimeUtc + context.JobRunTime) >= context.NextFireTimeUtc.Value )
            {
                level = LogEventLevel.Warning;
            }

            _logger.Write(level, "Job {QuartzJob} was executed at {QuartzFireTime}, run time {QuartzJobRunTime}, next fire time {QuartzNextFireTime}", 
                context.JobDetail.Description, context.FireTimeUtc, context.JobRunTime, context.NextFireTimeUtc.Value);
        }
        else
        {
            // With no next fire time, only the fire time and the run time are logged.
            _logger.Verbose("Job {QuartzJob} was executed at {QuartzFireTime}, run time {QuartzJobRunTime}", context.JobDetail.Description, context.FireTimeUtc, context.JobRunTime);
        }

        return Task.CompletedTask;
    }
}
