using System.Diagnostics.Metrics;
using Weltetor.Wildcat.Domain.Abstractions.Metrics.Gauges;

namespace Weltetor.Wildcat.Domain.Metrics.Gauges;

/// <summary>
/// The number of Quartz jobs running now, tagged with the job's name.
/// </summary>
public class QuartzJobGauge : IQuartzJobGauge
{
    private readonly UpDownCounter<int> _runningJobs;

    public QuartzJobGauge()
    {
        _runningJobs = new Meter("Weltetor.Wildcat.Quartz").CreateUpDownCounter<int>("quartz.jobs.running");
    }

    public void Start(string jobName)
    {
        _runningJobs.Add(1, new KeyValuePair<string, object?>("job", jobName));
    }

    public void Finish(string jobName)
    {
        _runningJobs.Add(-1, new KeyValuePair<string, object?>("job", jobName));
    }
}
