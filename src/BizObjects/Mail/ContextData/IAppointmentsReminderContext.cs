/*
 * Adds an appointment's title, description, location and two links to the common mail context.
 */
using System;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public interface IAppointmentsReminderContext : ICoordinatedMailContext
    {
        string AppointmentTitle { get; }

        /// <summary>
        /// Start and end are nullable, so a reminder may carry no time.
        /// </summary>
        DateTime? AppointmentStart { get; }

        DateTime? AppointmentEnd { get; }

        string AppointmentDescription { get; }

        string AppointmentLocation { get; }

        string AppointmentUrl { get; }

        string AppointmentStarterURL { get; }
    }
}
