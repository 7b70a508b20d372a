/*
 * Immutable record of a job type, its cron expression and its time zone id, from which the hosted
 * service builds one job and one trigger.
 */
namespace Weltetor.Wildcat.Quartz;

public class JobSchedule
{
    public JobSchedule(
        Type jobType,
        string cronExpression,
        string timeZoneId = "Europe/Stockholm"
        )
    {
        JobType = jobType;
        CronExpression = cronExpression;
        TimeZoneId = timeZoneId;
    }

    public Type JobType { get; }

    public string CronExpression { get; }

    public string TimeZoneId { get; }
}
