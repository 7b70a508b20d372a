/*
 * Adds a cron schedule to a trigger builder, setting the named time zone when TZConvert resolves
 * the id; an unresolved id keeps the schedule's default zone.
 */
using Quartz;
using TimeZoneConverter;

namespace Weltetor.Wildcat.Quartz;

public static class CronScheduleTriggerBuilderExtensions
{
    public static TriggerBuilder WithCronSchedule(
        this TriggerBuilder triggerBuilder,
        string cronExpression,
        string timeZoneId)
    {
        var cronSchedule = CronScheduleBuilder.CronSchedule(cronExpression);

        if (TZConvert.TryGetTimeZoneInfo(timeZoneId, out var timeZoneInfo)) 
        {
            cronSchedule = cronSchedule.InTimeZone(timeZoneInfo);
        }

        return triggerBuilder.WithSchedule(cronSchedule);
    }
}
