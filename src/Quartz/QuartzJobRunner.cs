/*
 * Wrapper that Quartz runs for every job. It records the run on a gauge, opens a DI scope with a
 * new correlation id and sv-SE culture, resolves the real job type from the job detail and runs
 * that job. Jobs that disallow concurrency first take a lock from ILockManager keyed by their
 * JobId, and a failed attempt is raised as LockedException. Every error passes through
 * HandleError, so Quartz receives a JobExecutionException.
 */
using Weltetor.Wildcat.Domain.Abstractions.Exceptions;
using Weltetor.Wildcat.Domain.Abstractions.Metrics.Gauges;
using Weltetor.Wildcat.Domain.Abstractions.Services.Locking;
using CorrelationId.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Quartz.Spi;
using Serilog;
using Serilog.Context;
using System.Globalization;
using System.Reflection;

namespace Weltetor.Wildcat.Quartz;

public class QuartzJobRunner : JobBase
{
    private readonly IServiceProvider _serviceProvider;
    private readonly IQuartzJobGauge _quartzJobGauge;
    private readonly ILockManager _lockManager;

    public QuartzJobRunner(
        IServiceProvider serviceProvider,
        IQuartzJobGauge quartzJobGauge,
        ILogger logger,
        ILockManager lockManager
        ) : base(logger)
    {
        _serviceProvider = serviceProvider;
        _quartzJobGauge = quartzJobGauge;
        _lockManager = lockManager;
    }

    /// <summary>
    /// The runner has no identity of its own; lock keys come from the resolved job's JobId.
    /// </summary>
    public override Guid JobId => throw new NotSupportedException();

    public override async Task Execute(IJobExecutionContext context)
    {
        try
        {
            // Paired with Finish in the outer finally, so the gauge closes even when resolving or
            // running the job throws.
            _quartzJobGauge.Start(context.JobDetail.Description);

            using var scope = _serviceProvider.CreateScope();

            var correlationContextAccessor = scope.ServiceProvider.GetService<ICorrelationContextAccessor>();
            correlationContextAccessor.CorrelationContext = new CorrelationId.CorrelationContext(Guid.NewGuid().ToString(), "x-correlation-id");

            using var property = LogContext.PushProperty("XCorrelationId", correlationContextAccessor.CorrelationContext.CorrelationId);

            // Sets the culture on the current thread, so formatting and parsing inside the job use
            // sv-SE.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("sv-SE");

            var jobType = context.JobDetail.JobType;

            // Resolving from the scope gives the job scoped services, which are disposed when this
            // Execute leaves the outer try.
            var job = scope.ServiceProvider.GetRequiredService(jobType) as IJob;

            ILock? lockObject = null;

            try
            {
                var disallowConcurrentExecution = job.GetType().GetCustomAttribute<DisallowConcurrentExecutionAttribute>();

                // Locking is turned on by either the Quartz-level flag or the attribute on the
                // concrete class. The lock key is the job's JobId, read through a cast to JobBase.
                if (context.JobDetail.ConcurrentExecutionDisallowed || disallowConcurrentExecution != null)
                {
                    _logger.Debug("Locking {QuartzJob} with id {JobId}.", context.JobDetail.Description, ((JobBase)job).JobId );

                    lockObject = await _lockManager.TryLockAsync(((JobBase)job).JobId, context.CancellationToken);

                    if (!lockObject.Successful)
                    {
                        _logger.Debug("{QuartzJob} with id {JobId} was already locked. Skipping execution.", context.JobDetail.Description, ((JobBase)job).JobId);
                        throw new LockedException(((JobBase)job).JobId, job.GetType());
                    }
                }

                _logger.Debug("{QuartzJob} started at {UtcDateTime}.", context.JobDetail.Description, DateTime.UtcNow);

                await job.Execute(context);

                _logger.Debug("{QuartzJob} ended at {UtcDateTime}.", context.JobDetail.Description, DateTime.UtcNow);
            }
            catch(Exception ex)
            {
                _logger.Debug("{QuartzJob} failed at {UtcDateTime}.", context.JobDetail.Description, DateTime.UtcNow);
                // Rethrows as JobExecutionException, so the finally below still releases the lock
                // before Quartz and the listener see the error.
                HandleError(context, ex);
            }
            finally
            {
                if (lockObject != null )
                {
                    if (lockObject.Successful)
                    {
                        _logger.Debug("Releasing lock for {QuartzJob} with id {JobId}.", context.JobDetail.Description, ((JobBase)job).JobId);
                    }

                    // The lock is disposed whether or not it was acquired; the release message is
                    // logged only for a successful lock.
                    lockObject.Dispose();
                }
            }
        }
        finally
        {
            _quartzJobGauge.Finish(context.JobDetail.Description);
        }

    }
}
