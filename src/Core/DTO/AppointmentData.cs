/*
 * Adds to an appointment its optional module id, an expiry flag, a numeric status, and flags for
 * being blocked or disabled by date.
 */
using System;

using Veldabex.Core.Enums;


namespace Veldabex.Core.DTO
{
    public class AppointmentData : Appointment
    {
        public Guid? module_id { get; set; }
        public bool expired { get; set; }
        public int status { get; set; }
        public bool IsModuleItemBlocked { get; set; }
        public bool IsDisabledByDate { get; set; }
    }
}
