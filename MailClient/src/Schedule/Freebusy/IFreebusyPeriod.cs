/*
 * One free/busy period, with its start and end in both UTC and local time, and its type.
 */
namespace MailClient.Schedule.Freebusy
{
    using System;

    public interface IFreebusyPeriod
    {
        DateTime StartUtc { get; }
        DateTime EndUtc { get; }
        DateTime StartLocal { get; }
        DateTime EndLocal { get; }
        FreebusyType Type { get; }

    }
}
