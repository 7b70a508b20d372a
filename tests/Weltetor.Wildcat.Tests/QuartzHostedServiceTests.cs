/*
 * Drives QuartzHostedService directly, with an empty service provider, a scheduler factory under a
 * fresh instance name and the given schedules, then inspects the scheduler it built. The tests
 * cover the job key, description, cron and time zone of a scheduled job, starts that fail on a bad
 * schedule, and stopping a service that was never started.
 */
using System.Collections.Specialized;
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Quartz.Impl;
using Serilog.Events;
using Weltetor.Wildcat.Quartz;

namespace Weltetor.Wildcat.Tests;

public class QuartzHostedServiceTests
{
    /// <summary>
    /// Fires daily at noon, so no run is expected during a test.
    /// </summary>
    private const string Noon = "0 0 12 * * ?";

    private readonly TestSink _sink = new();

    /// <summary>
    /// A new GUID as the instance name gives each service its own scheduler instead of one shared
    /// by name within the process.
    /// </summary>
    private QuartzHostedService Create(params JobSchedule[] schedules) => new(
        _sink.CreateLogger(),
        new StdSchedulerFactory(new NameValueCollection { ["quartz.scheduler.instanceName"] = Guid.NewGuid().ToString() }),
        new QuartzJobFactory(new ServiceCollection().BuildServiceProvider()),
        schedules);

    /// <summary>
    /// No time zone is expected to give Europe/Stockholm, a Windows id its IANA equivalent, and an
    /// unknown id the machine's local zone.
    /// </summary>
    [Theory]
    [InlineData(null, "Europe/Stockholm")]
    [InlineData("W. Europe Standard Time", "Europe/Berlin")]
    [InlineData("Nowhere/Unknown", null)]
    public async Task StartAsync_schedules_the_job_type_on_its_cron_in_its_time_zone(string? timeZoneId, string? expectedZone)
    {
        var service = Create(timeZoneId == null ? new JobSchedule(typeof(NoopJob), Noon) : new JobSchedule(typeof(NoopJob), Noon, timeZoneId));

        await service.StartAsync(CancellationToken.None);

        // The job is looked up by the type's full name, and its description is expected to be the
        // short name.
        var job = await service.Scheduler.GetJobDetail(new JobKey(typeof(NoopJob).FullName!));
        var trigger = (ICronTrigger)(await service.Scheduler.GetTriggersOfJob(job!.Key)).Single();
        Assert.Equal(nameof(NoopJob), job.Description);
        Assert.Equal(typeof(NoopJob), job.JobType);
        Assert.Equal(Noon, trigger.CronExpressionString);
        Assert.Equal(expectedZone ?? TimeZoneInfo.Local.Id, trigger.TimeZone.Id);
        Assert.True(service.Scheduler.IsStarted);

        await service.StopAsync(CancellationToken.None);
        Assert.True(service.Scheduler.IsShutdown);
    }

    /// <summary>
    /// Invalid cron text, and the same job type scheduled twice, which gives both schedules the
    /// same full-name job key.
    /// </summary>
    public static TheoryData<JobSchedule[]> BadSchedules => new()
    {
        new[] { new JobSchedule(typeof(NoopJob), "not a cron") },
        new[] { new JobSchedule(typeof(NoopJob), Noon), new JobSchedule(typeof(NoopJob), Noon) },
    };

    [Theory]
    [MemberData(nameof(BadSchedules))]
    public async Task StartAsync_logs_and_throws_on_a_bad_schedule(JobSchedule[] schedules)
    {
        var service = Create(schedules);

        await Assert.ThrowsAnyAsync<Exception>(() => service.StartAsync(CancellationToken.None));

        // Exactly one Error event with the fixed template is expected before the exception reaches
        // the caller.
        var logged = Assert.Single(_sink.Events);
        Assert.Equal(LogEventLevel.Error, logged.Level);
        Assert.Equal("Error on StartAsync", logged.MessageTemplate.Text);
        await service.StopAsync(CancellationToken.None);
    }

    [Fact]
    public async Task StopAsync_without_a_scheduler_does_nothing()
    {
        // With no StartAsync there is no scheduler, so stopping must neither throw nor log.
        await Create().StopAsync(CancellationToken.None);

        Assert.Empty(_sink.Events);
    }
}
