/*
 * Checks JobBase.HandleError through ThrowingJob. When told to throw, it must wrap the error as
 * the inner exception of a JobExecutionException that does not refire, and log exactly one event
 * carrying the error. Cancellation, lock, bad-request and request errors log as Warning, and any
 * other error logs as Error.
 */
using Quartz;
using Serilog.Events;
using Weltetor.Wildcat.Domain.Abstractions.Exceptions;

namespace Weltetor.Wildcat.Tests;

public class JobBaseTests
{
    private readonly TestSink _sink = new();

    public static TheoryData<Exception, LogEventLevel> Errors => new()
    {
        { new TaskCanceledException(), LogEventLevel.Warning },
        { new LockedException(Guid.NewGuid(), typeof(NoopJob)), LogEventLevel.Warning },
        { new BadRequestException("invalid", null), LogEventLevel.Warning },
        { new RequestException(503), LogEventLevel.Warning },
        { new InvalidOperationException(), LogEventLevel.Error },
    };

    [Theory]
    [MemberData(nameof(Errors))]
    public async Task HandleError_logs_by_kind_and_throws_without_refire(Exception error, LogEventLevel level)
    {
        var thrown = await Assert.ThrowsAsync<JobExecutionException>(
            () => new ThrowingJob(_sink.CreateLogger(), error, true).Execute(Contexts.Create()));

        Assert.Same(error, thrown.InnerException);
        Assert.False(thrown.RefireImmediately);
        var logged = Assert.Single(_sink.Events);
        Assert.Equal(level, logged.Level);
        Assert.Same(error, logged.Exception);
    }

    [Fact]
    public async Task HandleError_only_logs_when_told_not_to_throw()
    {
        // With throwing turned off, Execute completes normally but still writes one Error event.
        await new ThrowingJob(_sink.CreateLogger(), new InvalidOperationException(), false).Execute(Contexts.Create());

        Assert.Equal(LogEventLevel.Error, Assert.Single(_sink.Events).Level);
    }
}
