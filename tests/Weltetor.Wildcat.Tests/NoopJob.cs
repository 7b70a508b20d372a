/*
 * Quartz job that does nothing, used where the tests need a job type.
 */
using Quartz;

namespace Weltetor.Wildcat.Tests;

public class NoopJob : IJob
{
    public Task Execute(IJobExecutionContext context) => Task.CompletedTask;
}
