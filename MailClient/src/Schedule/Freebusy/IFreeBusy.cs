/*
 * Free/busy block with a UTC start and end and its periods.
 */
namespace MailClient.Schedule.Freebusy {
    using System;
    using System.Collections.Generic;

    public interface IFreebusy {
        DateTime StartUtc       { get; }
        DateTime EndUtc         { get; }
        IEnumerable<IFreebusyPeriod> Periods {get;}
    }
}
