/*
 * Gives Quartz a QuartzJobRunner from the service provider on every firing and ignores the bundle;
 * the runner then resolves the real job type itself. ReturnJob does nothing.
 */
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Quartz.Spi;

namespace Weltetor.Wildcat.Quartz;

public class QuartzJobFactory : IJobFactory
{
    private readonly IServiceProvider _serviceProvider;

    public QuartzJobFactory(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public IJob NewJob(TriggerFiredBundle bundle, IScheduler scheduler)
    {
        return _serviceProvider.GetRequiredService<QuartzJobRunner>();
    }

    public void ReturnJob(IJob job)
    {

    }
}
