/*
 * Holds an item's id, numeric type, title, optional image id, and start and end dates for a
 * scheduler entry.
 */
using System;

namespace Veldabex.Web.ViewModel.DTO.React
{
    public class SchedulerData
    {
        public Guid item_id { get; set; }

        public int itemType_id { get; set; }

        public string title { get; set; }

        public Guid? image_file_id { get; set; }

        public DateTime startDate { get; set; }
        public DateTime endDate { get; set; }
    }
}
