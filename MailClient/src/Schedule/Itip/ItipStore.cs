/*
 * Store that finds, adds and removes schedule objects by UID during iTIP handling. One
 * FindScheduleObject overload narrows the lookup by a UTC recurrence ID, and FindAll returns a
 * sequence for the UID.
 */
namespace MailClient.Schedule.Itip {
    using MailClient.Attachments;
    using System;
    using System.Collections.Generic;

    public interface ItipStore {
        IScheduleObject FindScheduleObject(string uid);
        IScheduleObject FindScheduleObject(string uid, DateTime recurrenceIdUtc);

        IEnumerable<IScheduleObject> FindAll(string uid);

        void AddScheduleObject(IScheduleObject item);

        void RemoveScheduleObject(IScheduleObject item);
    }
}
