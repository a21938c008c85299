/*
 * Turns an incoming iTIP calendar into a classified message and then turns a chosen action into
 * stored changes and an outbound calendar. ProcessMessage dispatches on the calendar's METHOD to
 * one Process* routine. Each routine looks up every schedule component in the ItipStore, rates it
 * against the stored copy by sequence and stamp, and wraps it in an ItipMessageItem. PerformAction
 * then takes that ItipMessage and an ItipAction and may update the store through StoreComponents.
 * It may also build a reply, request, cancel, refresh, counter or decline-counter calendar through
 * the Create*Message helpers, which rewrite the calendar they are given in place.
 */
using System;
using System.Collections.Generic;
using MailClient.Schedule.Recurrence;
using MailClient.iCalendar;
using MailClient.Schedule.Attendee;
using MailClient.Storage.Application.Event;
using MailClient.TimeZone;
using IcalendarModel = MailClient.iCalendar;


namespace MailClient.Schedule.Itip
{
    /// <summary>
    /// Stateless set of static routines; the only shared data is the read-only list of property
    /// names that count as a reschedule.
    /// </summary>
    public class ItipProcessor
    {
        /// <summary>
        /// Property names checked by HasScheduleDifferences; a change to any of these makes a newer
        /// REQUEST a RequestReschedule instead of a plain RequestUpdate.
        /// </summary>
        private static string[] scheduleProperties = new String[] { "DTSTART", "DTEND", "RRULE", "EXDATE", "EXRULE", "DUE" };
        
        /// <summary>
        /// Matches the METHOD value exactly and case-sensitively, so "request" or a null method
        /// falls through to the exception naming the unsupported method; uid is passed through
        /// unchanged into the resulting ItipMessage.
        /// </summary>
        public static ItipMessage ProcessMessage(Calendar calendarObject, string uid, ItipContext context)
        {
            switch(calendarObject.Method)
            {
                case "REQUEST":
                    return ProcessRequest(calendarObject, uid, context);
                case "REPLY":
                    return ProcessReply(calendarObject, uid, context);
                case "CANCEL":
                    return ProcessCancel(calendarObject, uid, context);
                case "REFRESH":
                    return ProcessRefresh(calendarObject, uid, context);
                case "COUNTER":
                    return ProcessCounter(calendarObject, uid, context);
                case "DECLINECOUNTER":
                    return ProcessDeclineCounter(calendarObject, uid, context);
            }

            throw new MailExceptions.Exception(String.Format(Resources.Schedule.Itip_base.TheMethodIsNotSupported, calendarObject.Method));
        }

        /// <summary>
        /// Classifies each component of a REQUEST against the store as Invalid, RequestInvite,
        /// Identical, RequestReschedule, RequestUpdate or Outdated, and reports RequestAll when a
        /// master component is present, otherwise RequestInstance.
        /// </summary>
        private static ItipMessage ProcessRequest(Calendar calendarObject, string uid, ItipContext context)
        {
            ItipMessageItem masterItem = null;
            List<ItipMessageItem> itemList = new List<ItipMessageItem>();

            foreach (ScheduleComponent component in calendarObject.ScheduleComponents)
            {
                // A component without RECURRENCE-ID is looked up by UID alone; an exception
                // instance is looked up by UID plus its recurrence id in UTC.
                IScheduleObject matchScheduleObject = GetObjectFromStore(calendarObject, component, context.Store);
                ItipMessageItemType itemType;
                List<IcalendarComponentDifference> diffComps = null;

                if (matchScheduleObject == null)
                { 
                    // check if this item is exception to some recurring event
                    if (component.RecurrenceId != default(DateTime))
                    {
                        // An unknown exception instance is only accepted as an invite when its
                        // master is already stored, because StoreComponents attaches new instances
                        // to a stored master and throws when none exists.
                        IScheduleObject masterScheduleObject = context.Store.FindScheduleObject(component.Uid);
                        if (masterScheduleObject == null)
                        {
                            itemType = ItipMessageItemType.Invalid;
                        }
                        else
                        {
                            itemType = ItipMessageItemType.RequestInvite;
                        }
                    }
                    else
                    {
                        itemType = ItipMessageItemType.RequestInvite;
                    }
                }
                else
                {
                    // The differences are taken against the first schedule component of the stored
                    // original calendar and are kept on the item so the caller can show what
                    // changed.
                    diffComps = IcalendarComparison.CompareComponents(matchScheduleObject.OriginalCalendar.GetFirstScheduleComponent(), component, new List<string>(), new List<string>());

                    // Zero or positive means the incoming component is the same version or newer
                    // than the stored one; a lower sequence or older stamp makes it Outdated.
                    if (CompareObjects(component, matchScheduleObject) >= 0)
                    {
                        // request for now version of it
                        if (diffComps.Count == 0)
                        {
                            itemType = ItipMessageItemType.Identical;
                        }
                        else if (HasScheduleDifferences(diffComps))
                        {
                            // Schedule changes take priority: if any difference touches DTSTART,
                            // DTEND, RRULE, EXDATE, EXRULE or DUE, the item is a reschedule even
                            // when other properties also changed.
                            itemType = ItipMessageItemType.RequestReschedule;
                        }
                        else
                        {
                            // Only differences that are neither bookkeeping properties nor the
                            // user's own ATTENDEE line count as a real update; e.g. a resent
                            // request whose only changes are DTSTAMP, SEQUENCE and the user's
                            // PARTSTAT is rated Identical.
                            bool containsUpdate = false;
                            foreach (IcalendarComponentDifference diff in diffComps)
                            {
                                // Whichever side of the difference carries a property is used, so
                                // a difference with only old values is still checked by name.
                                IProperty prop = diff.Property != null ? diff.Property : diff.OldValuesProperty;

                                // ignore timestamp update
                                if (prop.CapitalizedName != "DTSTAMP" && prop.CapitalizedName != "LAST-MODIFIED" &&
                                    prop.CapitalizedName != "SEQUENCE")
                                {
                                    // ignore user's own partstat update
                                    if (prop.CapitalizedName != "ATTENDEE" ||
                                        !(((CalAddressValue)prop.Values[0]).CalAddressData.Address.Equals(context.UserAddress.Address, StringComparison.InvariantCultureIgnoreCase)))
                                    {

                                        containsUpdate = true;
                                    }
                                }
                            }

                            if (containsUpdate)
                            {
                                itemType = ItipMessageItemType.RequestUpdate;
                            }
                            else
                            {
                                itemType = ItipMessageItemType.Identical;
                            }
                        }
                    }
                    else
                    {
                        itemType = ItipMessageItemType.Outdated;
                    }
                }

                // No item flags are set by any of the Process* routines.
                ItipMessageItemFlags itemFlags = 0;
                Schedule.Attendee.IAttendee userAttendee;
                // Works out the user's role in this component and returns the user's own attendee
                // entry through the out parameter.
                ScheduleUserRole userRole = ScheduleUtils.GetScheduleUserRole(component, context.UserAddress.Address, out userAttendee);

                // A null difference list, as for components with no stored match, is replaced by
                // an empty list, so items always carry a list.
                ItipMessageItem item = new ItipMessageItem(component, matchScheduleObject, itemType, userRole, userAttendee, itemFlags, diffComps == null ? new List<IcalendarComponentDifference>() : diffComps);

                // A component without RECURRENCE-ID is the master; if several such components
                // appear, the last one seen becomes the master item.
                if (component.RecurrenceId == default(DateTime))
                {
                    masterItem = item;
                }
                
                itemList.Add(item);
            }

            // The object kind comes from the first schedule component only: an Event gives Event,
            // a Task gives Task, anything else stays UnsupportedObject.
            ItipMessageObject itemObject = ItipMessageObject.UnsupportedObject;
            ScheduleComponent firstComponent = calendarObject.GetFirstScheduleComponent();
            if (firstComponent is IcalendarModel.Event)
            {
                itemObject = ItipMessageObject.Event;
            }
            else if (firstComponent is IcalendarModel.Task)
            {
                itemObject = ItipMessageObject.Task;
            }

            // Example: master plus two exceptions gives RequestAll with masterItem set; two
            // exceptions alone give RequestInstance with masterItem null.
            return new ItipMessage(context, ((masterItem != null) ? ItipType.RequestAll : ItipType.RequestInstance), 0,
                    itemObject, uid, masterItem, itemList, calendarObject);
        }

        /// <summary>
        /// Classifies each REPLY component and, for each one that is current, already copies the
        /// replying attendee's participation status onto the stored object, before any action is
        /// chosen.
        /// </summary>
        private static ItipMessage ProcessReply(Calendar calendarObject, string uid, ItipContext context)
        {
            ItipMessageItem masterItem = null;
            List<ItipMessageItem> itemList = new List<ItipMessageItem>();

            foreach (ScheduleComponent component in calendarObject.ScheduleComponents)
            {
                IScheduleObject matchScheduleObject = GetObjectFromStore(calendarObject, component, context.Store);
                ItipMessageItemType itemType;

                if (matchScheduleObject == null)
                {
                    itemType = ItipMessageItemType.Invalid;
                }
                else
                {
                    // Only sequence is compared here, not the stamp: a reply with sequence 2
                    // against a stored sequence of 2 is accepted, one with sequence 1 is Outdated.
                    if (component.Sequence >= matchScheduleObject.ComponentSequence)
                    {
                        itemType = ItipMessageItemType.Reply;

                        // update attendee participant status
                        IAttendee replyAttendee = null;
                        // The first ATTENDEE in the reply component is treated as the responder;
                        // any further attendees in the reply are not used.
                        foreach (IAttendee attendee in component.Attendees)
                        {
                            replyAttendee = attendee;
                            break;
                        }

                        foreach (IAttendee attendee in matchScheduleObject.Attendees)
                        {
                            // Every stored attendee whose address matches the responder without
                            // regard to case takes the responder's status.
                            if (attendee.AttendeeAddress.Equals(replyAttendee.AttendeeAddress, StringComparison.InvariantCultureIgnoreCase))
                            {
                                attendee.PartStatus = replyAttendee.PartStatus;
                            }
                        }
                    }
                    else
                    {
                        itemType = ItipMessageItemType.Outdated;
                    }
                }

                ItipMessageItemFlags itemFlags = 0;
                Schedule.Attendee.IAttendee userAttendee;
                ScheduleUserRole userRole = ScheduleUtils.GetScheduleUserRole(component, context.UserAddress.Address, out userAttendee);

                ItipMessageItem item = new ItipMessageItem(component, matchScheduleObject, itemType, userRole, userAttendee, itemFlags, new List<IcalendarComponentDifference>());

                if (component.RecurrenceId == default(DateTime))
                {
                    masterItem = item;
                }
                
                itemList.Add(item);
            }

            ItipMessageObject itemObject = ItipMessageObject.UnsupportedObject;
            ScheduleComponent firstComponent = calendarObject.GetFirstScheduleComponent();
            if (firstComponent is IcalendarModel.Event)
            {
                itemObject = ItipMessageObject.Event;
            }
            else if (firstComponent is IcalendarModel.Task)
            {
                itemObject = ItipMessageObject.Task;
            }

            // The message type is Reply whether or not a master component was present.
            return new ItipMessage(context, ItipType.Reply, 0, itemObject, uid, masterItem, itemList, calendarObject);
        }

        /// <summary>
        /// Classifies each CANCEL component: unknown ones are Invalid, ones at least as new as the
        /// stored version are Cancel, older ones are Outdated.
        /// </summary>
        private static ItipMessage ProcessCancel(Calendar calendarObject, string uid, ItipContext context)
        {
            ItipMessageItem masterItem = null;
            List<ItipMessageItem> itemList = new List<ItipMessageItem>();

            foreach (ScheduleComponent component in calendarObject.ScheduleComponents)
            {
                IScheduleObject matchScheduleObject = GetObjectFromStore(calendarObject, component, context.Store);
                ItipMessageItemType itemType;

                if (matchScheduleObject == null)
                {
                    itemType = ItipMessageItemType.Invalid;
                }
                else
                {
                    // Same version test as for requests, so a cancel carrying the same sequence
                    // and stamp as the stored copy is still honoured.
                    if (CompareObjects(component, matchScheduleObject) >= 0)
                    {
                        itemType = ItipMessageItemType.Cancel;
                    }
                    else
                    {
                        itemType = ItipMessageItemType.Outdated;
                    }
                }

                ItipMessageItemFlags itemFlags = 0;
                Schedule.Attendee.IAttendee userAttendee;
                ScheduleUserRole userRole = ScheduleUtils.GetScheduleUserRole(component, context.UserAddress.Address, out userAttendee);

                ItipMessageItem item = new ItipMessageItem(component, matchScheduleObject, itemType, userRole, userAttendee, itemFlags, new List<IcalendarComponentDifference>());

                if (component.RecurrenceId == default(DateTime))
                {
                    masterItem = item;
                }

                itemList.Add(item);
            }

            ItipMessageObject itemObject = ItipMessageObject.UnsupportedObject;
            ScheduleComponent firstComponent = calendarObject.GetFirstScheduleComponent();
            if (firstComponent is IcalendarModel.Event)
            {
                itemObject = ItipMessageObject.Event;
            }
            else if (firstComponent is IcalendarModel.Task)
            {
                itemObject = ItipMessageObject.Task;
            }

            // CancelAll when a master component was included, CancelInstance when only recurrence
            // instances were cancelled.
            return new ItipMessage(context, ((masterItem != null) ? ItipType.CancelAll : ItipType.CancelInstance), 0, itemObject, uid, masterItem, itemList, calendarObject);
        }

        /// <summary>
        /// Classifies each REFRESH component: any stored match is a Refresh, with no version check,
        /// and unknown ones are Invalid.
        /// </summary>
        private static ItipMessage ProcessRefresh(Calendar calendarObject, string uid, ItipContext context)
        {
            ItipMessageItem masterItem = null;
            List<ItipMessageItem> itemList = new List<ItipMessageItem>();

            foreach (ScheduleComponent component in calendarObject.ScheduleComponents)
            {
                IScheduleObject matchScheduleObject = GetObjectFromStore(calendarObject, component, context.Store);
                ItipMessageItemType itemType;

                if (matchScheduleObject == null)
                {
                    itemType = ItipMessageItemType.Invalid;
                }
                else
                {
                    itemType = ItipMessageItemType.Refresh;
                }

                ItipMessageItemFlags itemFlags = 0;
                Schedule.Attendee.IAttendee userAttendee;
                ScheduleUserRole userRole = ScheduleUtils.GetScheduleUserRole(component, context.UserAddress.Address, out userAttendee);

                ItipMessageItem item = new ItipMessageItem(component, matchScheduleObject, itemType, userRole, userAttendee, itemFlags, new List<IcalendarComponentDifference>());

                if (component.RecurrenceId == default(DateTime))
                {
                    masterItem = item;
                }

                itemList.Add(item);
            }

            ItipMessageObject itemObject = ItipMessageObject.UnsupportedObject;
            ScheduleComponent firstComponent = calendarObject.GetFirstScheduleComponent();
            if (firstComponent is IcalendarModel.Event)
            {
                itemObject = ItipMessageObject.Event;
            }
            else if (firstComponent is IcalendarModel.Task)
            {
                itemObject = ItipMessageObject.Task;
            }

            return new ItipMessage(context, ((masterItem != null) ? ItipType.RefreshAll : ItipType.RefreshInstance), 0, itemObject, uid, masterItem, itemList, calendarObject);
        }

        /// <summary>
        /// Classifies each COUNTER component and records how the proposal differs from the stored
        /// original, so the organizer can see the proposed changes.
        /// </summary>
        private static ItipMessage ProcessCounter(Calendar calendarObject, string uid, ItipContext context)
        {
            ItipMessageItem masterItem = null;
            List<ItipMessageItem> itemList = new List<ItipMessageItem>();
            List<IcalendarComponentDifference> diffComps = null;

            foreach (ScheduleComponent component in calendarObject.ScheduleComponents)
            {
                IScheduleObject matchScheduleObject = GetObjectFromStore(calendarObject, component, context.Store);
                ItipMessageItemType itemType;

                if (matchScheduleObject == null)
                {
                    itemType = ItipMessageItemType.Invalid;
                }
                else
                {

                    // The diff is computed before the version test, so Outdated counters carry
                    // their differences too.
                    diffComps = IcalendarComparison.CompareComponents(matchScheduleObject.OriginalCalendar.GetFirstScheduleComponent(), component, new List<string>(), new List<string>());

                    // A counter at least as new as the stored object becomes Counter; an older one
                    // is Outdated and keeps its differences.
                    if (CompareObjects(component, matchScheduleObject) >= 0)
                    {
                        itemType = ItipMessageItemType.Counter;
                    }
                    else
                    {
                        itemType = ItipMessageItemType.Outdated;
                    }
                }

                ItipMessageItemFlags itemFlags = 0;
                Schedule.Attendee.IAttendee userAttendee;
                ScheduleUserRole userRole = ScheduleUtils.GetScheduleUserRole(component, context.UserAddress.Address, out userAttendee);

                ItipMessageItem item = new ItipMessageItem(component, matchScheduleObject, itemType, userRole, userAttendee, itemFlags, diffComps == null ? new List<IcalendarComponentDifference>() : diffComps);

                if (component.RecurrenceId == default(DateTime))
                {
                    masterItem = item;
                }

                itemList.Add(item);
            }

            ItipMessageObject itemObject = ItipMessageObject.UnsupportedObject;
            ScheduleComponent firstComponent = calendarObject.GetFirstScheduleComponent();
            if (firstComponent is IcalendarModel.Event)
            {
                itemObject = ItipMessageObject.Event;
            }
            else if (firstComponent is IcalendarModel.Task)
            {
                itemObject = ItipMessageObject.Task;
            }

            return new ItipMessage(context, ((masterItem != null) ? ItipType.CounterAll : ItipType.CounterInstance), 0,
                    itemObject, uid, masterItem, itemList, calendarObject);
        }

        /// <summary>
        /// Classifies each DECLINECOUNTER component by the same version test as cancel, with no
        /// differences recorded.
        /// </summary>
        private static ItipMessage ProcessDeclineCounter(Calendar calendarObject, string uid, ItipContext context)
        {
            ItipMessageItem masterItem = null;
            List<ItipMessageItem> itemList = new List<ItipMessageItem>();

            foreach (ScheduleComponent component in calendarObject.ScheduleComponents)
            {
                IScheduleObject matchScheduleObject = GetObjectFromStore(calendarObject, component, context.Store);
                ItipMessageItemType itemType;

                if (matchScheduleObject == null)
                {
                    itemType = ItipMessageItemType.Invalid;
                }
                else
                {
                    if (CompareObjects(component, matchScheduleObject) >= 0)
                    {
                        itemType = ItipMessageItemType.DeclineCounter;
                    }
                    else
                    {
                        itemType = ItipMessageItemType.Outdated;
                    }
                }

                ItipMessageItemFlags itemFlags = 0;
                Schedule.Attendee.IAttendee userAttendee;
                ScheduleUserRole userRole = ScheduleUtils.GetScheduleUserRole(component, context.UserAddress.Address, out userAttendee);

                ItipMessageItem item = new ItipMessageItem(component, matchScheduleObject, itemType, userRole, userAttendee, itemFlags, new List<IcalendarComponentDifference>());

                if (component.RecurrenceId == default(DateTime))
                {
                    masterItem = item;
                }

                itemList.Add(item);
            }

            ItipMessageObject itemObject = ItipMessageObject.UnsupportedObject;
            ScheduleComponent firstComponent = calendarObject.GetFirstScheduleComponent();
            if (firstComponent is IcalendarModel.Event)
            {
                itemObject = ItipMessageObject.Event;
            }
            else if (firstComponent is IcalendarModel.Task)
            {
                itemObject = ItipMessageObject.Task;
            }

            return new ItipMessage(context, ((masterItem != null) ? ItipType.DeclineCounterAll : ItipType.DeclineCounterInstance), 0,
                    itemObject, uid, masterItem, itemList, calendarObject);
        }

        // differences that resulted in reschedule are Start, End, RRULE
        private static bool HasScheduleDifferences(ICollection<IcalendarComponentDifference> differences)
        {
            // Returns true at the first difference whose property name is in scheduleProperties,
            // and false for an empty collection.
            foreach (IcalendarComponentDifference diff in differences)
            {
                // If a difference has neither a new nor an old property the name stays empty,
                // which matches no entry and so never counts as a reschedule.
                string name = "";
                if (diff.Property != null)
                {
                    name = diff.Property.CapitalizedName;
                }
                else if (diff.OldValuesProperty != null)
                {
                    name = diff.OldValuesProperty.CapitalizedName;
                }

                if (Array.Exists<string>(scheduleProperties, delegate(string propName) { return name == propName; }))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Finds the stored object matching a component: by UID for a master, or by UID plus UTC
        /// recurrence id for an exception, converting the recurrence id with the calendar so its
        /// time zone can be applied.
        /// </summary>
        private static IScheduleObject GetObjectFromStore(Calendar calendarObject, ScheduleComponent scheduleComponent, ItipStore store)
        {
            if (scheduleComponent.RecurrenceId == default(DateTime))
            {
                return store.FindScheduleObject(scheduleComponent.Uid);
            }
            else
            {
                return store.FindScheduleObject(scheduleComponent.Uid, ScheduleComponent.GetUtcRecurrenceId(calendarObject, scheduleComponent));
            }
        }

        // returns null when no reply outbound message is needed
        public static Calendar PerformAction(ItipMessage result, ItipAction action)
        {
            // Request actions rebuild the full stored calendar for resending: from the master's
            // stored calendar, merged with every stored occurrence when recurring, or from all
            // matched instances merged into a new calendar.
            if (action.Type == ItipActionType.Request || action.Type == ItipActionType.RequestAttendee) 
            {
                Calendar requestMessage = null;
                if (result.MasterItem != null)
                {
                    if (result.MasterItem.MatchingObject != null)
                    {
                        // The stored object's own calendar is used and then rewritten in place by
                        // CreateRequestMessage, which sets its METHOD and purges properties.
                        requestMessage = result.MasterItem.MatchingObject.Calendar;
                        if (result.MasterItem.MatchingObject.Type == RecurringItemType.Recurring)
                        {
                            // Make one calendar composed of all occurences stored 
                            foreach(IScheduleObject scheduleObjects in result.Context.Store.FindAll(result.MasterItem.MatchingObject.ComponentUid))
                            {
                                ScheduleUtils.MergeCalendars(requestMessage,scheduleObjects.Calendar);
                            }
                        }
                    }
                    // else -> for reply handling it is ok not to have itipMessage masterItem matching object
                }
                else {
                    // Without a master, every matched instance's calendar is merged into a fresh
                    // calendar; unmatched instances are skipped.
                    requestMessage = new Calendar();
                    foreach (ItipMessageItem item in result.Items) // assume that all items belong to the same calendarObject - the same as method does nothing
                    {
                        if (item.MatchingObject != null)
                        {
                            ScheduleUtils.MergeCalendars(requestMessage, item.MatchingObject.Calendar);
                        }
                    }
                }

                return CreateRequestMessage(requestMessage, action, result.Context);
                
            }
            else if (action.Type == ItipActionType.ReplyAccept || action.Type == ItipActionType.ReplyTentative ||
                    action.Type == ItipActionType.ReplyDecline)
            {
                // Reply actions edit the received calendar itself: on each ATTENDEE line for the
                // user, RSVP is dropped and PARTSTAT is set to ACCEPTED, TENTATIVE or DECLINED.
                foreach (ScheduleComponent component in result.Calendar.ScheduleComponents)
                {
                    foreach (IProperty prop in component.Properties.FindAll("ATTENDEE"))
                    {
                        // The Values.Count check skips ATTENDEE properties with no value before
                        // the first value is cast to an address.
                        if (prop.Values.Count > 0 && (((CalAddressValue)prop.Values[0]).CalAddressData.Address.Equals(result.Context.UserAddress.Address, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            prop.Parameters.Remove("RSVP");    // remove RSVP

                            string partStatus = "";
                            switch (action.Type)
                            {
                                case ItipActionType.ReplyAccept:
                                    partStatus = "ACCEPTED";
                                    break;
                                case ItipActionType.ReplyTentative:
                                    partStatus = "TENTATIVE";
                                    break;
                                case ItipActionType.ReplyDecline:
                                    partStatus = "DECLINED";
                                    break;
                            }

                            prop.Parameters.SetParameterValueParameter("PARTSTAT", partStatus, false);  // set part stat
                        }
                    }
                }

                // Storing is skipped only for a decline of something never stored, e.g. declining
                // a new invite leaves the store untouched but still produces a reply; accepts and
                // tentatives are always stored.
                bool noMatchForDecline = true;
                foreach (ItipMessageItem subItem in result.Items)
                {
                    if (subItem.MatchingObject != null)
                    {
                        noMatchForDecline = false;
                        break;
                    }
                }

                if (!noMatchForDecline || (action.Type != ItipActionType.ReplyDecline))
                {
                    // The store is updated from the calendar before CreateReplyMessage strips its
                    // alarms and other attendees for sending.
                    StoreComponents(result, action);
                }

                return CreateReplyMessage(result.Calendar, action, result.Context);
            }
            else if (action.Type == ItipActionType.ReplyDelegate)
            {
                // not supported
                throw new MailExceptions.Exception(string.Format("Scheduling action '{0}' not supported.", action.Type.ToString()));
            }
            else if (action.Type == ItipActionType.Cancel || action.Type == ItipActionType.CancelAttendee)
            {
                // Cancel builds a new calendar holding the received VTIMEZONE components and
                // either the master component or every item's component.
                Calendar calendar = new Calendar(); 
                if (result.MasterItem != null)
                {
                    foreach (Component cmp in result.Calendar.Components)
                    {
                        if (cmp is IcalendarModel.TimeZone)
                        {
                            calendar.Components.Add(cmp);
                        }
                    }

                    calendar.Components.Add(result.MasterItem.Component);
                }
                else
                {
                    foreach (ItipMessageItem item in result.Items)
                    {
                        foreach (Component cmp in result.Calendar.Components)
                        {
                            if (cmp is IcalendarModel.TimeZone)
                            {
                                calendar.Components.Add(cmp);
                            }
                        }
                        calendar.Components.Add(item.Component);
                    }
                }

                // CancelAttendee makes the outbound cancel keep only the ATTENDEE line of the
                // action's calendar user.
                return CreateCancelMessage(calendar, action, result.Context, (action.Type == ItipActionType.CancelAttendee ? true : false));
            }
            else if (action.Type == ItipActionType.Refresh)
            {
                // Refresh sends the master component, or without a master only the first item's
                // component, together with the received time zones.
                Calendar calendar = new Calendar(); 
                if (result.MasterItem != null)
                {
                    foreach (Component cmp in result.Calendar.Components)
                    {
                        if (cmp is IcalendarModel.TimeZone)
                        {
                            calendar.Components.Add(cmp);
                        }
                    }

                    calendar.Components.Add(result.MasterItem.Component);
                }
                else
                {
                    foreach (ItipMessageItem item in result.Items)     // assume that all items belong to the same calendarObject - the same as method does nothing
                    {
                        foreach (Component cmp in result.Calendar.Components)
                        {
                            if (cmp is IcalendarModel.TimeZone)
                            {
                                calendar.Components.Add(cmp);
                            }
                        }
                        calendar.Components.Add(item.Component);

                        // The loop stops after the first item, so a refresh without a master
                        // covers one instance.
                        break;
                    }
                }

                return CreateRefreshMessage(calendar, action, result.Context);
            }
            else if (action.Type == ItipActionType.Counter)
            {
                // Counter uses the stored calendar of the master, or the first matched instance's
                // calendar; if no instance matches, an empty calendar is sent.
                Calendar requestMessage = null;
                if (result.MasterItem != null)
                {
                    if (result.MasterItem.MatchingObject != null)
                    {
                        requestMessage = result.MasterItem.MatchingObject.Calendar;
                    }
                    else
                    {
                        // A master item with no stored object cannot be countered and raises an
                        // error naming the component's summary.
                        throw new MailExceptions.Exception(String.Format(Resources.Schedule.Itip_base.CannotFindMatchingScheduleItem, result.MasterItem.Component.Summary));
                    }
                }
                else
                {
                    requestMessage = new Calendar();
                    foreach (ItipMessageItem item in result.Items)     // assume that all items belong to the same calendarObject - the same as method does nothing
                    {
                        if (item.MatchingObject != null)
                        {
                            requestMessage = item.MatchingObject.Calendar;
                            break;
                        }
                    }
                }

                return CreateCounterMessage(requestMessage, action, result.Context);
            }
            else if (action.Type == ItipActionType.DeclineCounter)
            {
                // Decline-counter sends the master component, or without a master only the first
                // item's component, with the received time zones; CreateDeclineCounterMessage then
                // trims it.
                Calendar calendar = new Calendar();
                if (result.MasterItem != null)
                {
                    foreach (Component cmp in result.Calendar.Components)
                    {
                        if (cmp is IcalendarModel.TimeZone)
                        {
                            calendar.Components.Add(cmp);
                        }
                    }

                    calendar.Components.Add(result.MasterItem.Component);
                }
                else
                {
                    foreach (ItipMessageItem item in result.Items)     // assume that all items belong to the same calendarObject - the same as method does nothing
                    {
                        foreach (Component cmp in result.Calendar.Components)
                        {
                            if (cmp is IcalendarModel.TimeZone)
                            {
                                calendar.Components.Add(cmp);
                            }
                        }
                        calendar.Components.Add(item.Component);

                        break;
                    }
                }

                return CreateDeclineCounterMessage(calendar, action, result.Context);
            }
            else if (action.Type == ItipActionType.Remove)
            {
                // update schedule object
                foreach (ItipMessageItem item in result.Items)
                {
                    if (item.MatchingObject != null)
                    {
                        // Each matched stored object is removed; unmatched items are ignored and
                        // no outbound calendar is produced.
                        result.Context.Store.RemoveScheduleObject(item.MatchingObject);
                    }
                }

                return null;
            }
            else if (action.Type == ItipActionType.AcceptCounter)
            {
                // With OutlookOriginated set, the proposed times are written directly onto each
                // matched non-recurring object; otherwise the counter's components are stored like
                // a request.
                if ((result.Flags & ItipMessageFlags.OutlookOriginated) != 0)
                {
                    foreach (ItipMessageItem item in result.Items)
                    {
                       // Ignore recurrence objects here - it makes sense to counter only specific occurence of the recurrence
                       // exception can be ommited because user modifies only exception and not whole recurrence
                       if (item.MatchingObject != null && (item.MatchingObject.Type != RecurringItemType.Recurring))
                       {
                           // Only EventItem objects get BeginUpdate/EndUpdate bracketing; other
                           // schedule objects are changed directly.
                           EventItem eventItem = item.MatchingObject as EventItem;

                           if (eventItem != null)
                           {
                               eventItem.BeginUpdate();
                           }

                           // The finally block makes EndUpdate run even when a missing time zone
                           // throws partway through.
                           try
                           {
                               // resolve start
                               string startTzid = item.Component.StartTzId;
                               
                               TimeZone.TimeZoneInfo startTimeZone;

                               if (startTzid != null)
                               {
                                   IcalendarModel.TimeZone timeZone = result.Calendar.GetTimeZone(startTzid);
                                   if (timeZone == null)
                                   {
                                       throw new MailExceptions.Exception(Resources.Protocols.CalDav.Synchronizer.TheCalendarDoesntContainATimezone);
                                   }

                                   startTimeZone = new TimeZone.TimeZoneInfo(timeZone);
                                                             
                               }
                               else
                               {
                                   DateTime dateTime = item.Component.Start;

                                   if (dateTime.Kind == DateTimeKind.Utc)
                                   {
                                       startTimeZone = TimeZone.TimeZoneInfo.Utc;
                                   }
                                   else
                                   {
                                       startTimeZone = TimeZone.TimeZoneInfo.Floating;
                                   }
                               }

                               // The proposed start is converted from its own zone into the stored
                               // object's start time zone before being assigned.
                               item.MatchingObject.Start = startTimeZone.ConvertTimeToTimeZone(item.Component.Start, item.MatchingObject.StartTimeZone);

                               // end or duration

                               IcalendarModel.Event eventComponent = item.Component as IcalendarModel.Event;

                               // Only event components update the end; a countered task keeps its
                               // stored end.
                               if (eventComponent != null)
                               {
                                   // An explicit DTEND is resolved like the start and converted
                                   // into the stored object's end time zone.
                                   if (eventComponent.End != DateTime.MinValue)
                                   {
                                       string endTzid = eventComponent.EndTzId;

                                       TimeZone.TimeZoneInfo endTimeZone;

                                       if (endTzid != null)
                                       {
                                           IcalendarModel.TimeZone timeZone = result.Calendar.GetTimeZone(endTzid);
                                           if (timeZone == null)
                                           {
                                               throw new MailExceptions.Exception(Resources.Protocols.CalDav.Synchronizer.TheCalendarDoesntContainATimezone);
                                           }

                                           endTimeZone = new TimeZone.TimeZoneInfo(timeZone);
                                       }
                                       else
                                       {
                                           DateTime dateTime = eventComponent.End;

                                           if (dateTime.Kind == DateTimeKind.Utc)
                                           {
                                               endTimeZone = TimeZone.TimeZoneInfo.Utc;
                                           }
                                           else
                                           {
                                               endTimeZone = TimeZone.TimeZoneInfo.Floating;
                                           }
                                       }

                                       item.MatchingObject.End = endTimeZone.ConvertTimeToTimeZone(eventComponent.End, item.MatchingObject.EndTimeZone);
                                   }
                                   else if (eventComponent.Duration != default(TimeSpan))
                                   {
                                       // Without DTEND a non-zero DURATION is applied instead.
                                       item.MatchingObject.Duration = eventComponent.Duration;
                                   }
                                   else if (eventComponent.StartIsDate)
                                   {
                                       // An all-day start with neither DTEND nor DURATION ends one
                                       // day later, e.g. a start of the 10th gives an end of the
                                       // 11th.
                                       item.MatchingObject.End = item.MatchingObject.Start.AddDays(1);
                                   }
                                   else
                                   {
                                       // A timed start with neither DTEND nor DURATION gets an end
                                       // equal to its start.
                                       item.MatchingObject.End = item.MatchingObject.Start;
                                   }
                               }
                           }
                           finally
                           {
                               if (eventItem != null)
                               {
                                   eventItem.EndUpdate();
                               }
                           }
                       }
                    }
                }
                else
                {
                    StoreComponents(result, action);
                }

                // The outbound request is built from the master's stored calendar, or from the
                // first item's stored calendar; with no items the result is null.
                if (result.MasterItem != null)
                {
                    return CreateRequestMessage(result.MasterItem.MatchingObject.Calendar, action, result.Context);
                }
                else
                {
                    foreach (ItipMessageItem item in result.Items)     // assume that all items belong to the same calendarObject - the same as method does nothing
                    {
                        // Returns on the first iteration, so only the first item's calendar is
                        // used.
                        return CreateRequestMessage(item.MatchingObject.Calendar, action, result.Context);
                    }

                    return null;
                }
            }

            // Reached for any action type not handled above.
            throw new MailExceptions.Exception(string.Format("Scheduling action '{0}' not supported.", action.Type.ToString()));
        }

        /// <summary>
        /// Builds an outbound message for a locally chosen action on a stored object rather than a
        /// received message; DeclineCounter, Remove, AcceptCounter and ReplyDelegate raise
        /// NotSupportedException.
        /// </summary>
        public static Calendar PerformAction(IScheduleObject scheduleObject, ItipAction action, ItipContext context)
        {
            if (action.Type == ItipActionType.Request || action.Type == ItipActionType.RequestAttendee) 
            {
                // The object's own calendar is the base; for a recurring object every other stored
                // occurrence with the same component UID is merged into it, skipping the object
                // itself.
                Calendar requestMessage = scheduleObject.Calendar;
                if (scheduleObject.Type == RecurringItemType.Recurring)
                {
                    // Make one calendar composed of all occurences stored 
                    foreach (IScheduleObject schedObject in context.Store.FindAll(scheduleObject.ComponentUid))
                    {
                        if (!schedObject.Equals(scheduleObject))
                        {
                            ScheduleUtils.MergeCalendars(requestMessage, schedObject.Calendar);
                        }
                    }
                }
                return CreateRequestMessage(requestMessage, action, context);
            }
            else if (action.Type == ItipActionType.ReplyAccept || action.Type == ItipActionType.ReplyTentative ||
                    action.Type == ItipActionType.ReplyDecline)
            {
                // For a recurring object every stored occurrence receives the new status, so the
                // reply covers the whole series; otherwise only this object does.
                List<IScheduleObject> schedObjects = new List<IScheduleObject>();

                if (scheduleObject.Type == RecurringItemType.Recurring)
                {
                    // Make one list of all occurences stored 
                    foreach (IScheduleObject schedObject in context.Store.FindAll(scheduleObject.ComponentUid))
                    {
                        schedObjects.Add(schedObject);
                    }
                }
                else
                {
                    schedObjects.Add(scheduleObject);
                }

                foreach (IScheduleObject schedObject in schedObjects)
                {
                    foreach (IAttendee attendee in schedObject.Attendees)
                    {
                        // perform action only on userAttendee
                        if (attendee.AttendeeAddress.Equals(context.UserAddress.Address, StringComparison.InvariantCultureIgnoreCase))
                        {
                            switch(action.Type)
                            {
                                case ItipActionType.ReplyAccept:
                                    attendee.PartStatus = new AttendeePartStatus(StandardAttendeePartStatus.Accepted);
                                    break;
                                case ItipActionType.ReplyDecline:
                                    attendee.PartStatus = new AttendeePartStatus(StandardAttendeePartStatus.Declined);
                                    break;
                                case ItipActionType.ReplyTentative:
                                    attendee.PartStatus = new AttendeePartStatus(StandardAttendeePartStatus.Tentative);
                                    break;
                            }

                            break;
                        }
                    }
                }

                // The reply starts from this object's calendar with the other occurrences merged
                // in, and CreateReplyMessage then trims it to the user's attendee line.
                Calendar replyMessage = scheduleObject.Calendar;
                foreach (IScheduleObject schedObject in schedObjects)
                {
                    if (!schedObject.Equals(scheduleObject))
                    {
                        ScheduleUtils.MergeCalendars(replyMessage, schedObject.Calendar);
                    }
                }

                return CreateReplyMessage(replyMessage, action, context);
            }
            else if (action.Type == ItipActionType.ReplyDelegate)
            {
                // not supported
                throw new NotSupportedException();
            }
            else if (action.Type == ItipActionType.Counter)
            {
                // Counter, Cancel, CancelAttendee and Refresh all rewrite the object's own
                // calendar in place through the matching Create*Message helper.
                return CreateCounterMessage(scheduleObject.Calendar, action, context);
            }
            else if (action.Type == ItipActionType.Cancel)
            {
                return CreateCancelMessage(scheduleObject.Calendar, action, context, false);
            }
            else if (action.Type == ItipActionType.CancelAttendee)
            {
                return CreateCancelMessage(scheduleObject.Calendar, action, context, true);
            }
            else if (action.Type == ItipActionType.Refresh)
            {
                return CreateRefreshMessage(scheduleObject.Calendar, action, context);
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Writes the components of a processed request or counter into the store; for any other
        /// message type it does nothing.
        /// </summary>
        public static void StoreComponents(ItipMessage result, ItipAction action)
        {
            // For the *All types ProcessRequest and ProcessCounter set a master item, which this
            // branch relies on.
            if (result.Type == ItipType.RequestAll || result.Type == ItipType.CounterAll)
            {
                // A snapshot of everything stored under the UID; each object that is updated is
                // crossed off, and whatever remains at the end is deleted.
                List<IScheduleObject> allStoredObjects = new List<IScheduleObject>(result.Context.Store.FindAll(result.Uid));

                // first process master item
                IScheduleObject masterObject = null;
                if (result.MasterItem.MatchingObject != null)
                {
                    // An existing master is updated from the received calendar and component and
                    // then used as the parent for new instances.
                    result.MasterItem.MatchingObject.UpdateObject(result.Calendar, result.MasterItem.Component);
                    allStoredObjects.Remove(result.MasterItem.MatchingObject);
                    masterObject = result.MasterItem.MatchingObject;
                }
                else 
                {
                    // A new master is created only for Event or Task components; any other kind
                    // yields null and raises InvalidScheduleItem before anything is added.
                    masterObject = CreateScheduleObject(result.Calendar, result.MasterItem.Component, null);
                    if (masterObject == null)
                    {
                        throw new MailExceptions.OperationException(Resources.Schedule.Itip_base.InvalidScheduleItem);
                    }
                    result.Context.Store.AddScheduleObject(masterObject);
                }

                // process all other items
                foreach (ItipMessageItem item in result.Items)
                {
                    if (item != result.MasterItem)
                    {
                        if (item.MatchingObject != null)
                        {
                            item.MatchingObject.UpdateObject(result.Calendar, item.Component);
                            allStoredObjects.Remove(item.MatchingObject);
                        }
                        else
                        {
                            // New exception instances are created with the master as parent so
                            // they attach to its series.
                            result.Context.Store.AddScheduleObject(CreateScheduleObject(result.Calendar, item.Component, masterObject));
                        }
                    }
                }

                //remove objects that are no longer needed
                foreach (IScheduleObject removeObject in allStoredObjects)
                {
                    // Example: the store holds a master and exceptions A and B; a full request
                    // carrying the master and A updates both and deletes B.
                    result.Context.Store.RemoveScheduleObject(removeObject);
                }

            }
            else if (result.Type == ItipType.RequestInstance || result.Type == ItipType.CounterInstance)
            {
                // Instance updates touch only the listed instances; other stored instances are
                // kept.
                foreach (ItipMessageItem item  in result.Items)
                {
                    if (item.MatchingObject != null)
                    {
                        item.MatchingObject.UpdateObject(result.Calendar, item.Component);
                    }
                    else
                    {
                        // A new instance needs a stored master with the same UID; without one the
                        // whole store operation stops with InvalidScheduleItem.
                        IScheduleObject foundMasterObject = result.Context.Store.FindScheduleObject(item.Component.Uid);
                        if (foundMasterObject != null)
                        {
                            result.Context.Store.AddScheduleObject(CreateScheduleObject(result.Calendar, item.Component, foundMasterObject));
                        }
                        else
                        {
                            throw new MailExceptions.OperationException(Resources.Schedule.Itip_base.InvalidScheduleItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new schedule object for an event or task component and attaches it to a parent
        /// of the matching kind; a parent of the other kind is passed as null, and other components
        /// yield null.
        /// </summary>
        private static IScheduleObject CreateScheduleObject(Calendar calendarObject, ScheduleComponent component, IScheduleObject parentItem)
        {
            IcalendarModel.Event @event = component as IcalendarModel.Event;
            if (@event != null)
            {
                return new Schedule.Event.EventComposer(calendarObject, @event, parentItem as Schedule.Event.IEvent);
            }

            IcalendarModel.Task task = component as IcalendarModel.Task;
            if (task != null)
            {
                return new Schedule.Task.TaskComposer(calendarObject, task, parentItem as Schedule.Task.ITask);
            }

            return null;
        }

        /// <summary>
        /// Rewrites the given calendar in place as a REQUEST and returns that same instance.
        /// </summary>
        public static Calendar CreateRequestMessage(Calendar updatedCalendar, ItipAction action, ItipContext context)
        {
            // remove properties
            PurgeOutboundCalendar(updatedCalendar);

            updatedCalendar.Method = "REQUEST";
            
            return updatedCalendar;
        }

        /// <summary>
        /// Turns the calendar into a REPLY in place: alarms are dropped and every ATTENDEE that is
        /// not the current user, including ones without a value, is removed from each component.
        /// </summary>
        public static Calendar CreateReplyMessage(Calendar updatedCalendar, ItipAction action, ItipContext context)
        {
            // remove valarm and all attendees except the user
            foreach (ScheduleComponent scheduleComponent in updatedCalendar.ScheduleComponents)
            {
                scheduleComponent.Components.Remove("VALARM");
                // remove nonuserAttendees
                foreach (IProperty prop in scheduleComponent.Properties.FindAll("ATTENDEE"))
                {
                    // The removal casts the property collection to List<IProperty>, so this
                    // requires Properties to be a List.
                    if ((prop.Values.Count == 0) || (!(((CalAddressValue)prop.Values[0]).CalAddressData.Address.Equals(context.UserAddress.Address, StringComparison.InvariantCultureIgnoreCase))))
                    {
                        ((List<IProperty>)scheduleComponent.Properties).Remove(prop);
                    }
                }
            }

            PurgeOutboundCalendar(updatedCalendar);

            updatedCalendar.Method = "REPLY";
            
            return updatedCalendar;
        }

        /// <summary>
        /// Turns the calendar into a CANCEL in place, raising each component's sequence by one,
        /// e.g. 2 becomes 3, so receivers find it newer than their stored copy and classify it as
        /// Cancel rather than Outdated.
        /// </summary>
        public static Calendar CreateCancelMessage(Calendar updatedCalendar, ItipAction action, ItipContext context, bool cancelAttendee)
        {
            foreach (ScheduleComponent scheduleComponent in updatedCalendar.ScheduleComponents)
            {
                scheduleComponent.Sequence += 1;

                scheduleComponent.Components.Remove("VALARM");

                // For an attendee cancel, only the ATTENDEE line matching the action's calendar
                // user is kept; attendees without a value are left as they are.
                if (cancelAttendee)
                {
                    foreach (IProperty prop in scheduleComponent.Properties.FindAll("ATTENDEE"))
                    {
                        if ((prop.Values.Count > 0) && !(((CalAddressValue)prop.Values[0]).CalAddressData.Address.Equals(action.CalendarUser.Address, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            ((List<IProperty>)scheduleComponent.Properties).Remove(prop);
                        }
                    }
                }
            }

            PurgeOutboundCalendar(updatedCalendar);

            updatedCalendar.Method = "CANCEL";
            
            return updatedCalendar;
        }

        /// <summary>
        /// Turns the first schedule component into a REFRESH in place: its alarms are dropped and
        /// only ATTENDEE lines for other addresses than the action's calendar user are removed,
        /// while all other properties stay.
        /// </summary>
        public static Calendar CreateRefreshMessage(Calendar updatedCalendar, ItipAction action, ItipContext context)
        {
            ScheduleComponent scheduleComponent = updatedCalendar.GetFirstScheduleComponent();
            scheduleComponent.Components.Remove("VALARM");
            // Enumerates a copy of the property list so removing from the live list does not
            // disturb the enumeration.
            foreach (IProperty prop in new List<IProperty>(scheduleComponent.Properties))
            {
                if (prop.CapitalizedName == "ATTENDEE" && prop.Values.Count > 0 && !(((CalAddressValue)prop.Values[0]).CalAddressData.Address.Equals(action.CalendarUser.Address, StringComparison.InvariantCultureIgnoreCase))
                    && prop.CapitalizedName != "DTSTAMP" && prop.CapitalizedName != "ORGANIZER" && prop.CapitalizedName != "UID"
                    && prop.CapitalizedName != "RECURRENCE-ID")
                {
                    ((List<IProperty>)scheduleComponent.Properties).Remove(prop);
                }
            }
            
            PurgeOutboundCalendar(updatedCalendar);

            updatedCalendar.Method = "REFRESH";
            
            return updatedCalendar;
        }

        /// <summary>
        /// Only purges and sets METHOD; the proposed values are sent as they are in the given
        /// calendar.
        /// </summary>
        public static Calendar CreateCounterMessage(Calendar updatedCalendar, ItipAction action, ItipContext context)
        {  
            PurgeOutboundCalendar(updatedCalendar);

            updatedCalendar.Method = "COUNTER";
            
            return updatedCalendar;
        }

        /// <summary>
        /// Reduces the first schedule component to DTSTAMP, ORGANIZER, UID, RECURRENCE-ID and
        /// SEQUENCE, with no alarms, and marks the calendar DECLINECOUNTER.
        /// </summary>
        public static Calendar CreateDeclineCounterMessage(Calendar updatedCalendar, ItipAction action, ItipContext context)
        {
            ScheduleComponent scheduleComponent = updatedCalendar.GetFirstScheduleComponent();
            scheduleComponent.Components.Remove("VALARM");
            foreach (IProperty prop in new List<IProperty>(scheduleComponent.Properties))
            {
                if (prop.CapitalizedName != "DTSTAMP" && prop.CapitalizedName != "ORGANIZER"
                    && prop.CapitalizedName != "UID" && prop.CapitalizedName != "RECURRENCE-ID" && prop.CapitalizedName != "SEQUENCE")
                {
                    ((List<IProperty>)scheduleComponent.Properties).Remove(prop);
                }
            }

            PurgeOutboundCalendar(updatedCalendar);

            updatedCalendar.Method = "DECLINECOUNTER";
            
            return updatedCalendar;
        }

        /// <summary>
        /// Strips every X-MS-OLK-SENDER property from the calendar's top-level components before
        /// sending; properties of nested components are not touched.
        /// </summary>
        private static void PurgeOutboundCalendar(Calendar calendarObject)
        {
            foreach (Component component in calendarObject.Components)
            {
                // remove outlook sender item
                component.Properties.RemoveAll(delegate(IProperty prop) { return prop.CapitalizedName == "X-MS-OLK-SENDER"; });
            }
        }

        /// <summary>
        /// Orders a received component against the stored object: a higher sequence wins, and the
        /// stamp decides only when sequences are equal; e.g. sequence 3 against 2 is positive, and
        /// equal sequences with an older incoming stamp are negative.
        /// </summary>
        private static int CompareObjects(ScheduleComponent scheduleComponent, IScheduleObject scheduleObject)
        {
            // check sequence first
            if (scheduleComponent.Sequence != scheduleObject.ComponentSequence)
            {
                return scheduleComponent.Sequence.CompareTo(scheduleObject.ComponentSequence);
            }
            else if (scheduleComponent.Stamp != scheduleObject.ComponentDtStamp)
            {
                return scheduleComponent.Stamp.CompareTo(scheduleObject.ComponentDtStamp);
            }

            // Same sequence and same stamp give zero, which every caller treats as current, not
            // outdated.
            return 0;
        }
    }
}
