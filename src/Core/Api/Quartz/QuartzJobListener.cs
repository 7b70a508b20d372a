/*
 * Logs the outcome of each job run on the scheduler. Failed runs are logged as errors with their
 * run time. Successful runs are logged at a level chosen by how much of the gap to the next fire
 * time the run used up, so jobs that risk overlapping their own schedule stand out. The veto and
 * pre-execution callbacks do nothing.
 */
using System.Threading;
using System.Threading.Tasks;
using Quartz;
using Serilog;
using Serilog.Events;

namespace Weltetor.Wildcat.Core.Api.Quartz
{
    public class QuartzJobListener : IJobListener
    {
        private readonly ILogger _logger;

        public QuartzJobListener(ILogger logger)
        {
            _logger = logger;
        }

        public string Name => "QuartzJobListener";

        public Task JobExecutionVetoed(
            IJobExecutionContext context, 
            CancellationToken cancellationToken = default)
        {
            return Task.CompletedTask;
        }

        public Task JobToBeExecuted(
            IJobExecutionContext context, 
            CancellationToken cancellationToken = default)
        {
            return Task.CompletedTask;
        }

        public Task JobWasExecuted(
            IJobExecutionContext context,
            JobExecutionException jobException,
            CancellationToken cancellationToken = default)
        {
            // A non-null exception here is whatever the job threw, such as the
            // JobExecutionException built by JobBase.HandleError.
            if(jobException != null)
            {
                _logger.Error(
                    jobException,
                    "Job {QuartzJob} was executed with error, run time {QuartzJobRunTime}",
                    context.JobDetail.Description,
                    context.JobRunTime);
            }
            else
            {
                // A null next fire time means the trigger will not fire again, so there is no gap
                // to compare against and the run is logged at Verbose.
                if (context.NextFireTimeUtc != null)
                {
                    var logLevel = LogEventLevel.Verbose;
                    // Example: a job fires at 12:00 and its next fire time is 12:10. A 10-minute
                    // run reaches 12:10 and is logged as an Error. A 6-minute run, doubled,
                    // reaches 12:12 and is logged as a Warning. A 4-minute run, doubled, reaches
                    // only 12:08 and stays Verbose.
                    if (context.FireTimeUtc + context.JobRunTime >= context.NextFireTimeUtc)
                    {
                        // Job run time is close or bigger than the next fire time
                        logLevel = LogEventLevel.Error;
                    }
                    else if (context.FireTimeUtc + context.JobRunTime * 2 >= context.NextFireTimeUtc)
                    {
                        // Job run time is close or bigger than half the time until the next fire time
                        logLevel = LogEventLevel.Warning;
                    }

                    _logger.Write(
                        logLevel,
                        "Job {QuartzJob} was executed at {QuartzFireTime}, run time {QuartzJobRunTime}, next fire time {QuartzNextFireTime}",
                        context.JobDetail.Description,
                        context.FireTimeUtc,
                        context.JobRunTime,
                        context.NextFireTimeUtc.Value);
                }
                else
                {
                    _logger.Verbose(
                        "Job {QuartzJob} was executed at {QuartzFireTime}, run time {QuartzJobRunTime}",
                        context.JobDetail.Description,
                        context.FireTimeUtc,
                        context.JobRunTime);
                }
            }

            return Task.CompletedTask;
        }
    }
}
