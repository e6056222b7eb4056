/*
 * Serializable print data for a training event: header fields, people and content as preformatted
 * strings, plus two lists of the nested AgendaDay type, each of which holds AgendaItem rows. All
 * lists start empty in their constructors and can only be filled in place.
 */
using System;
using System.Collections.Generic;

namespace Veldabex.BizObjects.Model.PrintModels
{
    [Serializable]
    public class TrainingEventPrintModel
    {
        [Serializable]
        public class AgendaDay
        {
            /// <summary>
            /// One preformatted string for the day; the items of the day are held separately in
            /// AgendaItems.
            /// </summary>
            public String TrainingTime { get; set; }

            public List<AgendaItem> AgendaItems { get; private set; }

            public AgendaDay()
            {
                AgendaItems = new List<AgendaItem>();
            }
        }

        [Serializable]
        public class AgendaItem
        {
            public String Day { get; set; }
            public String Content { get; set; }
            public String Target { get; set; }
            public String Topic { get; set; }
        }

        public String Title { get; set; }
        public String Tag { get; set; }
        public String Date { get; set; }

        /// <summary>
        /// DayTimes and AgendaDays share the AgendaDay type but are separate lists, filled
        /// independently.
        /// </summary>
        public List<AgendaDay> DayTimes { get; private set; }
        public List<AgendaDay> AgendaDays { get; private set; }

        public String TrainingLocationTitle { get; set; }
        public String TrainersNames { get; set; }
        public String Participants { get; set; }

        public String LearningType { get; set; }
        public String LearningContent { get; set; }
        public String EducationTime { get; set; }
        public String CourseUnits { get; set; }


        public String ContactPerson { get; set; }
        public String HintsForParticipants { get; set; }
        public String ProtocolCreator { get; set; }

        public TrainingEventPrintModel()
        {
            DayTimes = new List<AgendaDay>();
            AgendaDays = new List<AgendaDay>();
        }
    }
}
