using Quartz;
using Serilog;
using Weltetor.Wildcat.Quartz;

namespace Weltetor.Wildcat.Tests;

/// <summary>
/// Calls the test back on each run; its JobId is fixed so a test can hold its lock.
/// </summary>
[DisallowConcurrentExecution]
public class ProbeJob : JobBase
{
    public static readonly Guid Id = new("0b8e6d2c-5f4a-4c1e-9d37-2a6f8b1e4c59");

    private readonly Action _onRun;

    public ProbeJob(ILogger logger, Action onRun) : base(logger)
    {
        _onRun = onRun;
    }

    public override Guid JobId => Id;

    public override Task Execute(IJobExecutionContext context)
    {
        _onRun();
        return Task.CompletedTask;
    }
}
