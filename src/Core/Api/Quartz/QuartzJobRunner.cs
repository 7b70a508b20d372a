/*
 * Wraps each job run. It gives the run a fresh correlation id and pushes that id into the Serilog
 * log context. It records start and finish on the job gauge. It resolves the actual job type from
 * a new DI scope, so scoped services live only for that run.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Weltetor.Wildcat.Domain.Abstractions.Metrics.Gauges;
using CorrelationId;
using CorrelationId.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Serilog.Context;

namespace Weltetor.Wildcat.Core.Api.Quartz
{
    public class QuartzJobRunner : IJob
    {
        const string HeaderKey = "x-correlation-id";

        private readonly ICorrelationContextAccessor _correlationContextAccessor;
        private readonly IServiceProvider _serviceProvider;
        private readonly IQuartzJobGauge _quartzJobGauge;

        public QuartzJobRunner(
            ICorrelationContextAccessor correlationContextAccessor,
            IServiceProvider serviceProvider,
            IQuartzJobGauge quartzJobGauge)
        {
            _correlationContextAccessor = correlationContextAccessor;
            _serviceProvider = serviceProvider;
            _quartzJobGauge = quartzJobGauge;
        }

        public async Task Execute(IJobExecutionContext context)
        {
            // A new GUID for every run, so all log entries of one run share one id.
            _correlationContextAccessor.CorrelationContext = new CorrelationContext(Guid.NewGuid().ToString(), HeaderKey);

            using (LogContext.PushProperty("XCorrelationId", _correlationContextAccessor.CorrelationContext.CorrelationId))
            {
                try
                {
                    _quartzJobGauge.Start(context.JobDetail.Description);

                    using (var scope = _serviceProvider.CreateScope())
                    {
                        // Sets the culture of the thread running the job to Swedish, so formatting
                        // and parsing inside the job follow that culture.
                        Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("sv-SE");

                        var jobType = context.JobDetail.JobType;
                        // The job type must be registered in the container, or GetRequiredService
                        // throws. The finally block still records the finish on the gauge.
                        var job = scope.ServiceProvider.GetRequiredService(jobType) as IJob;
                        await job.Execute(context);
                    }
                }
                finally
                {
                    _quartzJobGauge.Finish(context.JobDetail.Description);
                }
            }
        }
    }
}
