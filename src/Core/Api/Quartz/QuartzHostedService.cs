/*
 * Hosts a Quartz scheduler for the application's lifetime. StartAsync gets the scheduler from the
 * factory, installs the injected job factory and a QuartzJobListener, and starts it. It then
 * schedules one job with one cron trigger for each JobSchedule. StopAsync shuts the scheduler down
 * if it was created. Errors in either method are logged and rethrown so the host sees the failure.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Quartz;
using Quartz.Spi;
using Serilog;

namespace Weltetor.Wildcat.Core.Api.Quartz
{
    public class QuartzHostedService : IHostedService
    {
        private readonly ILogger _logger;

        private readonly ISchedulerFactory _schedulerFactory;
        private readonly IJobFactory _jobFactory;
        private readonly IEnumerable<JobSchedule> _jobSchedules;

        public QuartzHostedService(
            ILogger logger,
            ISchedulerFactory schedulerFactory,
            IJobFactory jobFactory,
            IEnumerable<JobSchedule> jobSchedules)
        {
            _logger = logger;
            _schedulerFactory = schedulerFactory;
            _jobSchedules = jobSchedules;
            _jobFactory = jobFactory;
        }

        /// <summary>
        /// Null until StartAsync has obtained it, which is why StopAsync checks for null.
        /// </summary>
        public IScheduler Scheduler { get; set; }

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            try
            {
                Scheduler = await _schedulerFactory.GetScheduler(cancellationToken);
                // Set before Start so that job instances are built by the injected factory.
                Scheduler.JobFactory = _jobFactory;
                Scheduler.ListenerManager.AddJobListener(new QuartzJobListener(_logger));
                await Scheduler.Start(cancellationToken);

                foreach (var jobSchedule in _jobSchedules)
                {
                    // Job identity is the type's full name, so two schedules for the same job type
                    // share an identity and the second ScheduleJob call fails.
                    var job = CreateJob(jobSchedule);
                    var trigger = CreateTrigger(jobSchedule);

                    await Scheduler.ScheduleJob(job, trigger, cancellationToken);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error on StartAsync");

                throw;
            }
        }

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            try
            {
                if (Scheduler != null)
                    await Scheduler.Shutdown(cancellationToken);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Exception on StopAsync");

                throw;
            }
        }

        /// <summary>
        /// The description holds the short type name, which JobBase, the listener and the runner
        /// use as the job's name in logs and gauges.
        /// </summary>
        private static IJobDetail CreateJob(JobSchedule schedule)
        {
            var jobType = schedule.JobType;
            return JobBuilder
                .Create(jobType)
                .WithIdentity(jobType.FullName)
                .WithDescription(jobType.Name)
                .Build();
        }

        /// <summary>
        /// The trigger identity is the job's full name plus ".trigger". An unparsable cron
        /// expression makes WithCronSchedule throw, which fails StartAsync.
        /// </summary>
        private static ITrigger CreateTrigger(JobSchedule schedule)
        {
            return TriggerBuilder
                .Create()
                .WithIdentity($"{schedule.JobType.FullName}.trigger")
                .WithCronSchedule(schedule.CronExpression)
                .WithDescription(schedule.CronExpression)
                .Build();
        }
    }
}
