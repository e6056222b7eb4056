/*
 * Serializable print structure in three levels, a schedule with days and each day with agenda
 * entries, where every value is a preformatted string. The lists are created in the constructors
 * and have private setters, so callers fill them in place rather than replace them.
 */
using System;
using System.Collections.Generic;

namespace Veldabex.BizObjects.Model.PrintModels
{
    [Serializable]
    public class SchedulePrintModel
    {
        public String Title { get; set; }
        public String Tag { get; set; }
        public String Date { get; set; }
        public String TrainingLocationTitle { get; set; }
        public String TrainersNames { get; set; }
        /// <summary>
        /// Created empty, so it is never null on a constructed instance; days are added in the
        /// order they should print.
        /// </summary>
        public List<SchedulePrintDay> ScheduleDays { get; private set; }

        public SchedulePrintModel()
        {
            ScheduleDays = new List<SchedulePrintDay>();
        }
    }

    [Serializable]
    public class SchedulePrintDay
    {
        public String DayNumber { get; set; }
        public String DaySummaryCU { get; set; }
        public String DaySummaryET { get; set; }
        public String DayEndTime { get; set; }
        /// <summary>
        /// Like ScheduleDays, created empty and filled in place with Add.
        /// </summary>
        public List<SchedulePrintEntry> AgendaEntries { get; private set; }

        public SchedulePrintDay()
        {
            AgendaEntries = new List<SchedulePrintEntry>();
        }
    }

    [Serializable]
    public class SchedulePrintEntry
    {
        public String Time { get; set; }
        public String Subject { get; set; }
        public String Content { get; set; }
        public String LearningTarget { get; set; }
        public String Competency { get; set; }
        public String MethodAndMedia { get; set; }
        public String CU { get; set; }
        public String ET { get; set; }
    }
}
