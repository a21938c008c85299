/*
 * Returns free/busy blocks for a time range given in local time.
 */
namespace MailClient.Schedule.Freebusy {
    using System;
    using System.Collections.Generic;

    public interface IFreebusyInfo {
        IEnumerable<IFreebusy> GetFreebusyInformation(DateTime startLocal, DateTime endLocal);
    }
}
