/*
 * Plain data row for one learning target on a training agenda day;
 * GetTrainingAgendaLearningTargets fills these by column name through Dapper.
 */
using System;
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects
{
    [ComVisible(true)]
    public class TrainingAgendaLearningTarget
    {
        public int DayNumber { get; set; }
        public int OrderId { get; set; }
        public Guid AgendaDayId { get; set; }
        public Guid LearningTargetId { get; set; }
        public string LearningTargetTitle { get; set; }
    }
}
