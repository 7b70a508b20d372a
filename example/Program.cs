/*
 * Builds and runs a generic host that schedules Quartz jobs. ConfigureServices registers a console
 * Serilog logger, correlation ids, the scheduler and job factories, the job runner, the
 * running-jobs gauge, the in-process lock manager and the hosted service, then the heartbeat job
 * and its schedule. CreateHostBuilder is public so StartTests can build on these registrations and
 * override some of them.
 */
using CorrelationId.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Quartz;
using Quartz.Impl;
using Quartz.Spi;
using Serilog;
using Weltetor.Wildcat.Domain.Abstractions.Metrics.Gauges;
using Weltetor.Wildcat.Domain.Abstractions.Services.Locking;
using Weltetor.Wildcat.Domain.Metrics.Gauges;
using Weltetor.Wildcat.Domain.Services.Locking;
using Weltetor.Wildcat.Quartz;

namespace Weltetor.Wildcat.Example;

public static class Program
{
    public static Task Main(string[] args)
    {
        return CreateHostBuilder(args).Build().RunAsync();
    }

    public static IHostBuilder CreateHostBuilder(string[] args)
    {
        return Host.CreateDefaultBuilder(args)
            .ConfigureServices(services =>
            {
                // FromLogContext is what fills the XCorrelationId slot in the output template.
                services.AddSingleton<ILogger>(new LoggerConfiguration()
                    .MinimumLevel.Verbose()
                    .Enrich.FromLogContext()
                    .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {XCorrelationId} {Message:lj}{NewLine}{Exception}")
                    .CreateLogger());
                services.AddDefaultCorrelationId();
                services.AddSingleton<ISchedulerFactory, StdSchedulerFactory>();
                services.AddSingleton<IJobFactory, QuartzJobFactory>();
                services.AddTransient<QuartzJobRunner>();
                services.AddSingleton<IQuartzJobGauge, QuartzJobGauge>();
                // A singleton, so every job run shares one lock dictionary.
                services.AddSingleton<ILockManager, LockManager>();
                services.AddHostedService<QuartzHostedService>();

                services.AddTransient<HeartbeatJob>();
                // Quartz cron with a seconds field: fires every five seconds, starting at second
                // zero.
                services.AddSingleton(new JobSchedule(typeof(HeartbeatJob), "0/5 * * * * ?"));
            });
    }
}
