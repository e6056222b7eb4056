using System;
using Veldabex.Web.ViewModel.DTO.React.Enums;

namespace Veldabex.Web.ViewModel.DTO.React
{
    public class GaugeData
    {
        public Guid? id { get; set; }
        public string itemTitle { get; set; }

        public string gaugeTitle { get; set; }

        /// <summary>
        /// percentage and previousPercentage are nullable, while value and previousValue are plain
        /// ints, so an unset value reads as 0.
        /// </summary>
        public int? percentage { get; set; }

        /// <summary>
        /// Value of the gauge
        /// </summary>
        public int value { get; set; }

        /// <summary>
        /// Previous Value of the gauge
        /// </summary>
        public int previousValue { get; set; }

        public int? previousPercentage { get; set; }


        public StatusLevel status { get; set; }
        public bool hasDropdown { get; set; }
        public string link { get; set; }
        public string tooltip { get; set; }
        public bool isTimeValue { get; set; }
    }

    /// <summary>
    /// Represents the graph for educationTime
    /// </summary>
    public class EducationTimeGaugeData : GaugeData
    {
        /// <summary>
        /// Each entry is a plain GaugeData. The object keeps its own inherited gauge fields
        /// alongside this list.
        /// </summary>
        public System.Collections.Generic.List<GaugeData> gaugeDataList { get; set; }
    }
}
