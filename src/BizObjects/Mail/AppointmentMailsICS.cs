/*
 * Builds iCalendar (ICS) text for training appointments and room bookings by filling bracketed
 * tokens in a fixed VCALENDAR/VEVENT template. The training and location builders each gather a
 * start, end, title, description and location from their own source and pass them to BuildICSItem,
 * which does all token substitution. The DataRow overload only forwards to the parameter overload.
 * BuildICSItem converts the times to UTC and inserts an optional VALARM block from GetAlarm. The
 * event UID is the Guid the caller supplies, so a later CANCEL or REQUEST built with the same Guid
 * refers to the same calendar event.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using log4net;
using Veldabex.BizObjects.ItemBooking;
using Veldabex.BizObjects.Mail.ContextData;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Mail
{
    [ComVisible(true)]
    public class AppointmentMailsICS
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(AppointmentMailsICS)); 

        /// <summary>
        /// Template for a single VEVENT with CRLF line endings; BuildICSItem replaces each
        /// bracketed token. [ALARM] has no CRLF of its own because GetAlarm returns either an empty
        /// string or a block that already ends with one. The field is public and static, so
        /// changing it changes every ICS built afterwards.
        /// </summary>
        public static string ICS_ENVELOPE = (
            "BEGIN:VCALENDAR\r\n" +
            "METHOD:[METHOD]\r\n" +
            "PRODID:-//WELRODOR GmbH//Veldabex//DE\r\n" +
            "VERSION:2.0\r\n" +
            "BEGIN:VEVENT\r\n" +
            "DTSTAMP:[TIMESTAMP]\r\n" +
            "SUMMARY:[TITLE]\r\n" +
            "UID:[GUIDofEVENT]\r\n" +
            "LOCATION:[LOCATION]\r\n" +
            "DTSTART:[DTSTART]\r\n" +
            "DTEND:[DTEND]\r\n" +
            "DESCRIPTION:[DESCRIPTION]\r\n" +
            "STATUS:BOOKED\r\n" +
            "[ALARM]" +
            "END:VEVENT\r\n" +
            "END:VCALENDAR").Replace("QUOT", "\"");

        /// <summary>
        /// The member name itself is written into the METHOD line through ToString, so renaming a
        /// member changes the generated calendar.
        /// </summary>
        public enum Method
        {
            PUBLISH,
            CANCEL,
            REQUEST
        }

        #region ICS Builder

        //How description should look like for a ics file:
        /*
        Zeit: Dienstag, 20. Juni 2017 14:00-15:30\n
        Ort: Online\n
        \n
        *~*~*~*~*~*~*~*~*~*\n
        \n
        FOOBARFOOBAR.\n
        */
        public static string BuildICSItemFromTraining(Guid trainingId, DateTime trainingStart, DateTime? trainingEnd, string title, string titleForLearners, string location, string description, string externalLink, bool isMsTeams, Method method, string attendeeMail, string senderMail, string virtualSessionLink, int? hoursBeforeStartToRemind=null, bool isHybrid= false)
        {
            // A missing end makes the event zero-length, with end equal to start.
            DateTime trainingEndCalculated = trainingEnd ?? trainingStart;
            // Each \\n is a literal backslash followed by n, the iCalendar text escape for a line
            // break, because the whole description has to stay on the single DESCRIPTION line.
            string iCalendarDescription = "Zeit: [DATE]\\nOrt: [LOCATION]\\n\\n*~*~*~*~*~*~*~*~*~*\\n\\n[DESCRIPTION]\\n";
            // On a single day only the end time is repeated. For example, a start at 14:00 and an
            // end at 15:30 give the long weekday and date followed by 14:00-15:30. Weekday and
            // month names follow the current culture.
            if (trainingStart.Date.Equals(trainingEndCalculated.Date))
            {
                iCalendarDescription = iCalendarDescription.Replace("[DATE]", trainingStart.ToString("dddd, d. MMMM yyyy HH:mm") + "-" + trainingEndCalculated.ToString("HH:mm"));
            }
            else
            {
                // When start and end fall on different days, both get a short weekday and a
                // dd.MM.yyyy date, joined by a spaced dash.
                iCalendarDescription = iCalendarDescription.Replace("[DATE]", trainingStart.ToString("ddd, dd.MM.yyyy HH:mm") + " - " + trainingEndCalculated.ToString("ddd, dd.MM.yyyy HH:mm"));
            }

            // A cancellation never shows the virtual session link, neither in the description nor
            // as the location.
            string trainingVirtualSessionLink = (method == Method.CANCEL) ? string.Empty : virtualSessionLink;

            // Precedence for the location text is the external link, then the virtual session
            // link, then the plain location, as the next step and the final call apply it.
            string locationOrLink = string.IsNullOrEmpty(externalLink) ? trainingVirtualSessionLink : externalLink;

            iCalendarDescription = iCalendarDescription.Replace("[LOCATION]", string.IsNullOrEmpty(locationOrLink) ? location : locationOrLink);

            iCalendarDescription = iCalendarDescription.Replace("[TITLE]", title);

            // CRLF breaks in the free text become the same \\n escape. A null or empty description
            // leaves the part after the separator empty.
            iCalendarDescription = iCalendarDescription.Replace("[DESCRIPTION]", !string.IsNullOrEmpty(description) ? description.Replace("\r\n", "\\n") : "");

            Guid appointmentId = trainingId; //Use trainingId as identifier for the event

            // The summary uses the learner title when one is set and falls back to the internal
            // title. The location passed on follows the same precedence as in the description.
            return BuildICSItem(appointmentId, trainingStart, trainingEnd ?? trainingStart, method, string.IsNullOrEmpty(titleForLearners) ? title : titleForLearners, iCalendarDescription, string.IsNullOrEmpty(locationOrLink) ? location : locationOrLink, attendeeMail, senderMail, hoursBeforeStartToRemind);
        }

        /// <summary>
        /// Reads a training row and forwards it to the overload above. A null endDate keeps the end
        /// equal to the start. ToString turns DBNull text columns into empty strings, which the
        /// overload treats as unset. The casts of training_id and startDate throw if those columns
        /// are null.
        /// </summary>
        public static string BuildICSItemFromTraining(DataRow training, Method method, string attendeeMail, string senderMail, string virtualSessionLink, int? hoursBeforeStartToRemind=null)
        {
            Guid id = (Guid)training["training_id"];
            DateTime trainingStart = (DateTime)training["startDate"];
            DateTime trainingEnd = trainingStart;
            if (!training.IsNull("endDate"))
            {
                trainingEnd = (DateTime)training["endDate"];
            }

            return BuildICSItemFromTraining(id,
                trainingStart,
                trainingEnd,
                training["title"].ToString(),
                training["titleForLearners"].ToString(),
                training["veranstaltungsort"].ToString(),
                training["description"].ToString(),
                training["externalLink"].ToString(),
                CommonHelper.GetBool(training["isMsTeams"],false),
                method,
                attendeeMail,
                senderMail,
                virtualSessionLink,
                hoursBeforeStartToRemind,
                false
            );
        }

        /// <summary>
        /// The location Guid becomes the event UID. The summary is a resource text with {seminar}
        /// replaced, and the location reads "eventLocation, room". startDate must have a value,
        /// because casting an empty nullable throws. No attendee, description or reminder is
        /// written.
        /// </summary>
        public static string BuildICSForTrainingModel(string itemTitle, string eventLocation, string room, DateTime? startDate, DateTime? endDate, Guid locationId, Method method, string senderMail, AppUser appUser)
        {
            Guid appointmentId = locationId;
            DateTime eventStartEnd = (DateTime)startDate;
            DateTime eventEnd = eventStartEnd;

            if (endDate.HasValue)
            {
                eventEnd = endDate.Value;
            }

            string title = appUser.ResourceString("MailTemplate.AdminTool.Placeholder.roomBooking.ICS.subject").Replace("{seminar}", itemTitle);
            string location = eventLocation + ", " + room;
            string description = "";

            return BuildICSItem(appointmentId, eventStartEnd, eventEnd, method, title, description, location, null, senderMail);
        }

        /// <summary>
        /// Produces the same shape as BuildICSForTrainingModel but takes the start, end, title,
        /// location and Rooom from the booking context. The context's StartDate must be set.
        /// </summary>
        public static string BuildICSItemForLocationMail(ITrainingBookingContext itemContext, Guid locationId, Method method, string senderMail, AppUser appUser)
        {
            Guid appointmentId = locationId;
            DateTime eventStartEnd = (DateTime)itemContext.TrainingData.StartDate;
            DateTime eventEnd = eventStartEnd;

            if (itemContext.TrainingData.EndDate != null)
            {
                eventEnd = (DateTime)itemContext.TrainingData.EndDate;
            }

            string title = appUser.ResourceString("MailTemplate.AdminTool.Placeholder.roomBooking.ICS.subject").Replace("{seminar}", itemContext.TrainingData.Title);
            string location = itemContext.TrainingData.Location + ", " + itemContext.Rooom;
            string description = "";

            return BuildICSItem(appointmentId, eventStartEnd, eventEnd, method, title, description, location, null, senderMail);
        }












        /// <summary>
        /// Values are inserted unchanged, so any text containing line breaks must already be
        /// escaped, as BuildICSItemFromTraining does with its description.
        /// </summary>
        public static string BuildICSItem(Guid appointmentID, DateTime eventStart, DateTime eventEnd, Method method, string title, string description, string location, string attendeeMail, string senderMail, int? hoursBeforeStartToRemind=null)
        {
            // Quotes are replaced in the bare envelope before any value is inserted, so quotes
            // inside titles or descriptions are kept.
            string ICS = ICS_ENVELOPE.Replace("\"", "'");
            ICS = ICS.Replace("[METHOD]", method.ToString());
            ICS = ICS.Replace("[GUIDofEVENT]", appointmentID.ToString());
            ICS = ICS.Replace("[SENDERMAIL]", senderMail);
            if (attendeeMail != null)
            {
                ICS = ICS.Replace("[ATTENDEEMAIL]", attendeeMail);
            }
            ICS = ICS.Replace("[TITLE]", title);
            ICS = ICS.Replace("[LOCATION]", location);
            ICS = ICS.Replace("[DESCRIPTION]", description);
            // DTSTAMP is the moment of building, in UTC. The escaped T and Z are written
            // literally, so 13:30:05 UTC ends in T133005Z.
            ICS = ICS.Replace("[TIMESTAMP]", DateTime.UtcNow.ToString(@"yyyyMMdd\THHmmss\Z"));
            // Start and end are converted to UTC first. ToUniversalTime treats a DateTime of
            // unspecified kind as local time.
            ICS = ICS.Replace("[DTSTART]", eventStart.ToUniversalTime().ToString(@"yyyyMMdd\THHmmss\Z")); //date-time (1.1) in Form "YYYYMMDD"T"HHMMSS"Z"
            ICS = ICS.Replace("[DTEND]", eventEnd.ToUniversalTime().ToString(@"yyyyMMdd\THHmmss\Z")); //date-time (1.1) in Form "YYYYMMDD"T"HHMMSS"Z"
            ICS = ICS.Replace("[ALARM]", GetAlarm(hoursBeforeStartToRemind));
            return ICS;
        }

        #endregion

        /// <summary>
        /// Returns a VALARM that displays a reminder the given number of hours before DTSTART; for
        /// example, 24 gives TRIGGER:-PT24H. Null, zero or negative values return an empty string,
        /// and the event then has no alarm.
        /// </summary>
        private static string GetAlarm(int? hoursBeforeStartToRemind)
        {
            if (hoursBeforeStartToRemind==null || hoursBeforeStartToRemind < 1)
            {
                return string.Empty;
            }

            return string.Format("BEGIN:VALARM\r\n" +
                                 "TRIGGER:-PT{0}H\r\n" +
                                 "DESCRIPTION:Booking\r\n"+
                                 "ACTION:DISPLAY\r\n" +
                                 "END:VALARM\r\n"
                ,hoursBeforeStartToRemind);
        }
    }

}
