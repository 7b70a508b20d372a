/*
 * Builds real Quartz execution contexts for a NoopJob whose description is its name, fired at the
 * fixed FireTime, with a chosen run time and optional next fire time.
 */
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Triggers;
using Quartz.Spi;

namespace Weltetor.Wildcat.Tests;

/// <summary>
/// A real Quartz execution context for a run fired at <see cref="FireTime"/>.
/// </summary>
public static class Contexts
{
    public static readonly DateTimeOffset FireTime = new(2026, 1, 1, 10, 0, 0, TimeSpan.Zero);

    public static IJobExecutionContext Create(TimeSpan runTime = default, DateTimeOffset? nextFireTime = null)
    {
        var job = JobBuilder.Create<NoopJob>().WithDescription(nameof(NoopJob)).Build();
        var bundle = new TriggerFiredBundle(job, new SimpleTriggerImpl("trigger"), null, false, FireTime, FireTime, null, nextFireTime);
        // The scheduler is null, so code under test must not touch context.Scheduler.
        return new JobExecutionContextImpl(null!, bundle, new NoopJob()) { JobRunTime = runTime };
    }
}
