/*
 * Holds one appointment for display to a learner: its id, a title, optional start and end dates,
 * an icon number, a link, a preformatted date text and a location.
 */
using System;

using Veldabex.Core.Enums;


namespace Veldabex.Core.DTO
{
    public class Appointment
    {
        public Guid id { get; set; }
        public string titleForLearner { get; set; }
        public DateTime? startdate { get; set; }
        public DateTime? enddate { get; set; }
        public int icon { get; set; }
        public string link { get; set; }
        public string startEndDateText { get; set; }
        public string location { get; set; }
    }
}
