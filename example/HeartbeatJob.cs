/*
 * Example job that logs the local time at information level on each run and keeps one fixed JobId
 * for every instance.
 */
using Quartz;
using Serilog;
using Weltetor.Wildcat.Quartz;

namespace Weltetor.Wildcat.Example;

/// <summary>
/// Quartz will not start a second run of this job while one is still running, even if the next
/// five-second firing comes first.
/// </summary>
[DisallowConcurrentExecution]
public class HeartbeatJob : JobBase
{
    public HeartbeatJob(ILogger logger) : base(logger)
    {
    }

    public override Guid JobId { get; } = new("6f1c2a9e-3b7d-4e58-9a41-0c5d8e2b7f13");

    public override Task Execute(IJobExecutionContext context)
    {
        _logger.Information("Heartbeat at {LocalTime}", DateTime.Now.ToString("F"));
        return Task.CompletedTask;
    }
}
