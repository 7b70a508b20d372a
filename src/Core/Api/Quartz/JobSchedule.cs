/*
 * Pairs a job type with the cron expression that QuartzHostedService turns into a Quartz job and
 * its trigger.
 */
using System;

namespace Weltetor.Wildcat.Core.Api.Quartz
{
    public class JobSchedule
	{
        public JobSchedule(Type jobType, string cronExpression)
        {
            JobType = jobType;
            CronExpression = cronExpression;
        }

        public Type JobType { get; }

        public string CronExpression { get; }
    }
}
