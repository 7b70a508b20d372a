/*
 * Calls QuartzJobListener.JobWasExecuted directly on contexts from Contexts and checks the single
 * event it logs. A failed run logs at a level chosen by the inner exception of the
 * JobExecutionException, with that wrapper attached.
 */
using Quartz;
using Serilog.Events;
using Weltetor.Wildcat.Domain.Abstractions.Exceptions;
using Weltetor.Wildcat.Quartz;

namespace Weltetor.Wildcat.Tests;

public class QuartzJobListenerTests
{
    private readonly TestSink _sink = new();

    public static TheoryData<Exception, LogEventLevel> Failures => new()
    {
        { new InvalidOperationException(), LogEventLevel.Error },
        { new LockedException(Guid.NewGuid(), typeof(NoopJob)), LogEventLevel.Debug },
        { new OperationCanceledException(), LogEventLevel.Warning },
    };

    [Theory]
    [MemberData(nameof(Failures))]
    public async Task A_failed_run_logs_by_inner_exception(Exception error, LogEventLevel level)
    {
        var jobException = new JobExecutionException(error, false);

        await new QuartzJobListener(_sink.CreateLogger()).JobWasExecuted(Contexts.Create(), jobException);

        var logged = Assert.Single(_sink.Events);
        Assert.Equal(level, logged.Level);
        Assert.Same(jobException, logged.Exception);
    }

    /// <summary>
    /// A run of 5 minutes with the next firing 5 minutes after FireTime logs Warning. A run of 4 of
    /// those 5 minutes logs Verbose, and with no next fire time even 60 minutes logs Verbose.
    /// </summary>
    [Theory]
    [InlineData(5, 5, LogEventLevel.Warning)]
    [InlineData(4, 5, LogEventLevel.Verbose)]
    [InlineData(60, null, LogEventLevel.Verbose)]
    public async Task A_run_logs_by_whether_it_reached_the_next_fire_time(int runMinutes, int? nextFireMinutes, LogEventLevel level)
    {
        var context = Contexts.Create(
            TimeSpan.FromMinutes(runMinutes),
            nextFireMinutes == null ? null : Contexts.FireTime.AddMinutes(nextFireMinutes.Value));

        await new QuartzJobListener(_sink.CreateLogger()).JobWasExecuted(context, null);

        var logged = Assert.Single(_sink.Events);
        Assert.Equal(level, logged.Level);
        // QuartzJob holds the job description and renders as a quoted string.
        Assert.Equal("\"NoopJob\"", logged.Properties["QuartzJob"].ToString());
    }
}
