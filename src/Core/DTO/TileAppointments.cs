/*
 * Feeds an appointment tile: a list of appointments, a total count kept apart from the list, and a
 * text shown when there are none.
 */
using System.Collections.Generic;

namespace Veldabex.Core.DTO
{
    public class TileAppointments
    {
        public List<Appointment> appointments { get; set; }
        public int totalAppointments { get; set; }
        public string noAppointmentsText { get; set; }
    }
}
