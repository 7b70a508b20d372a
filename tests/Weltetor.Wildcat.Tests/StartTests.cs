/*
 * Runs the example Program's host end to end, swapping in the test logger, a scheduler factory
 * under a fresh instance name and a ProbeJob that fires every second. The first test reads the
 * quartz.jobs.running counter through a MeterListener and checks the culture, gauge readings,
 * correlation ids and listener events of real runs. The second holds ProbeJob's lock through the
 * host's own ILockManager and checks that runs are skipped and logged until the lock is freed.
 */
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Diagnostics.Metrics;
using System.Globalization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Quartz;
using Quartz.Impl;
using Serilog;
using Serilog.Events;
using Weltetor.Wildcat.Domain.Abstractions.Exceptions;
using Weltetor.Wildcat.Domain.Abstractions.Services.Locking;
using Weltetor.Wildcat.Example;
using Weltetor.Wildcat.Quartz;

namespace Weltetor.Wildcat.Tests;

/// <summary>
/// The start's own registrations, with a ProbeJob firing every second added.
/// </summary>
public class StartTests
{
    private readonly TestSink _sink = new();
    /// <summary>
    /// One culture name per ProbeJob run; empty means no run reached Execute.
    /// </summary>
    private readonly ConcurrentQueue<string> _runCultures = new();

    private IHost BuildHost()
    {
        return Program.CreateHostBuilder([])
            .ConfigureServices(services =>
            {
                // The dependency container resolves the last registration of a service type, so
                // this logger and factory replace Program's.
                services.AddSingleton(_sink.CreateLogger());
                services.AddSingleton<ISchedulerFactory>(new StdSchedulerFactory(
                    new NameValueCollection { ["quartz.scheduler.instanceName"] = Guid.NewGuid().ToString() }));
                services.AddTransient(provider => new ProbeJob(
                    provider.GetRequiredService<ILogger>(),
                    () => _runCultures.Enqueue(CultureInfo.CurrentCulture.Name)));
                // Fires every second, so two runs fit easily inside the wait.
                services.AddSingleton(new JobSchedule(typeof(ProbeJob), "* * * * * ?"));
            })
            .Build();
    }

    /// <summary>
    /// Matches both the exact template text and ProbeJob as QuartzJob, ignoring events from any
    /// other job.
    /// </summary>
    private IEnumerable<LogEvent> ProbeEvents(string messageTemplate)
    {
        return _sink.Events.Where(e => e.MessageTemplate.Text == messageTemplate
            && e.Properties["QuartzJob"].ToString() == "\"ProbeJob\"");
    }

    /// <summary>
    /// Polls every 50 ms and fails once waited reaches 15000, after 300 polls.
    /// </summary>
    private static async Task WaitUntil(Func<bool> condition)
    {
        for (var waited = 0; !condition(); waited += 50)
        {
            Assert.True(waited < 15000, "timed out");
            await Task.Delay(50);
        }
    }

    [Fact]
    public async Task A_job_runs_through_the_runner_with_culture_correlation_id_gauge_and_listener()
    {
        var gaugeReadings = new ConcurrentQueue<int>();
        var running = 0;
        using var meterListener = new MeterListener
        {
            InstrumentPublished = (instrument, listener) =>
            {
                // Only the running-jobs counter is listened to.
                if (instrument.Name == "quartz.jobs.running")
                    listener.EnableMeasurementEvents(instrument);
            }
        };
        meterListener.SetMeasurementEventCallback<int>((_, value, tags, _) =>
        {
            // Keeps a running sum of ProbeJob's +1 and -1 changes, so each reading is its count of
            // runs in progress; Interlocked because callbacks can arrive on different threads.
            if (tags.ToArray().Contains(new KeyValuePair<string, object?>("job", nameof(ProbeJob))))
                gaugeReadings.Enqueue(Interlocked.Add(ref running, value));
        });
        meterListener.Start();
        using var host = BuildHost();

        await host.StartAsync();
        // Two started events mean one run has finished and a second has begun.
        await WaitUntil(() => ProbeEvents("{QuartzJob} started at {UtcDateTime}.").Count() >= 2);
        await host.StopAsync();

        // The first run is expected to see sv-SE as its current culture.
        Assert.Equal("sv-SE", _runCultures.First());
        // The counter reaches 1 for the first run, falls back to 0 when it ends, and returns to 1
        // for the second run.
        Assert.Equal(new[] { 1, 0, 1 }, gaugeReadings.Take(3));
        var correlationIds = ProbeEvents("{QuartzJob} started at {UtcDateTime}.")
            .Select(e => e.Properties["XCorrelationId"].ToString())
            .ToList();
        // Each run is expected to log under its own correlation id.
        Assert.NotEqual(correlationIds[0], correlationIds[1]);
        Assert.NotEmpty(ProbeEvents("Job {QuartzJob} was executed at {QuartzFireTime}, run time {QuartzJobRunTime}, next fire time {QuartzNextFireTime}"));
    }

    [Fact]
    public async Task A_job_whose_lock_is_held_is_skipped_until_the_lock_is_freed()
    {
        using var host = BuildHost();
        // The lock is taken before the host starts, so every firing meets a held lock.
        var held = await host.Services.GetRequiredService<ILockManager>().TryLockAsync(ProbeJob.Id, CancellationToken.None);

        await host.StartAsync();
        await WaitUntil(() => ProbeEvents("Job {QuartzJob} was executed with error, run time {QuartzJobRunTime}").Any());

        // No run reached ProbeJob.Execute while the lock was held.
        Assert.Empty(_runCultures);
        // The template text must match the logged template character for character.
        var skipped = ProbeEvents("{QuartzJob} got locked excetpion: {@LockedException}").First();
        Assert.Equal(LogEventLevel.Warning, skipped.Level);
        Assert.Equal(typeof(ProbeJob), Assert.IsType<LockedException>(skipped.Exception).ObjectType);
        // The listener is expected to log the locked run at Debug, as QuartzJobListenerTests also
        // expect.
        Assert.Equal(LogEventLevel.Debug, ProbeEvents("Job {QuartzJob} was executed with error, run time {QuartzJobRunTime}").First().Level);

        // Freeing the lock lets the next firing run, which the culture queue records.
        held.Dispose();
        await WaitUntil(() => !_runCultures.IsEmpty);
        await host.StopAsync();
    }
}
