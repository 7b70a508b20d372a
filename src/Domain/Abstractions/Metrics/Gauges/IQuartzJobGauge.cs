/*
 * Counts running jobs by name: Start when a run begins, Finish when it ends.
 */
namespace Weltetor.Wildcat.Domain.Abstractions.Metrics.Gauges;

public interface IQuartzJobGauge
{
    void Start(string jobName);

    void Finish(string jobName);
}
