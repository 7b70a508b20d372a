/*
 * Starts a Quartz scheduler when the host starts and shuts it down when the host stops. StartAsync
 * installs the job factory and the logging listener, starts the scheduler, then registers one job
 * and one cron trigger for each JobSchedule passed to the constructor. Errors are logged and
 * rethrown, so a failure here fails host startup.
 */
using Microsoft.Extensions.Hosting;
using Quartz;
using Quartz.Spi;
using Serilog;

namespace Weltetor.Wildcat.Quartz;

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
        IEnumerable<JobSchedule> jobSchedules
        )
    {
        _logger = logger;
        _schedulerFactory = schedulerFactory;
        _jobSchedules = jobSchedules;
        _jobFactory = jobFactory;
    }

    /// <summary>
    /// Null until StartAsync obtains the scheduler; StopAsync handles that case by completing at
    /// once.
    /// </summary>
    public IScheduler Scheduler { get; set; }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        try
        {
            Scheduler = await _schedulerFactory.GetScheduler(cancellationToken);
            Scheduler.JobFactory = _jobFactory;
            Scheduler.ListenerManager.AddJobListener( new QuartzJobListener(_logger));

            await Scheduler.Start(cancellationToken);

            // The job identity is the type's full name, so two schedules for the same job type
            // collide and the scheduler rejects the second, which ends startup through the catch
            // below.
            foreach (var jobSchedule in _jobSchedules)
            {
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
            await (Scheduler?.Shutdown(cancellationToken) ?? Task.CompletedTask);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Exception on StopAsync");
            throw;
        }
    }

    private static IJobDetail CreateJob(JobSchedule schedule)
    {
        var jobType = schedule.JobType;

        return JobBuilder
            .Create(jobType)
            .WithIdentity(jobType.FullName)
            .WithDescription(jobType.Name)
            .Build();
    }

    private static ITrigger CreateTrigger(JobSchedule schedule)
    {
        // The trigger identity is the job type's full name plus ".trigger", and its description
        // holds the cron expression.
        return TriggerBuilder
            .Create()
            .WithIdentity(schedule.JobType.FullName + ".trigger")
            .WithCronSchedule(schedule.CronExpression, schedule.TimeZoneId)
            .WithDescription(schedule.CronExpression)
            .Build();
    }
}
