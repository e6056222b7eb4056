/*
 * Holds an item's education time figures and formats minutes as localized text. resourceString
 * turns a resource key into a format pattern. Training titles use their own key in both helpers.
 * GetFormattedEducationTime fills the pattern with one duration string from CommonHelper.
 * GetEducationTimeToolTip splits the minutes through EducationTimeStructure and passes hours as
 * {0} and minutes as {1}.
 */
using System;
using Veldabex.Core.Enums;
using WELRODOR.Utils;

namespace Veldabex.Web.UI.ViewModel.DTO
{
    public class EducationTimeInfo
    {
        private const string EDUCATIONTIME = "LearnerDesktop.Stats.History.EducationTimeFormat";
        private const string EDUCATIONTIMETOOLTIP = "LearnerDesktop.Stats.History.Caption.EducationTime.ToolTip";
        private const String TRAININGTITLEEDUCATIONTIME = "LearnerDesktop.TrainingTitleInfo.EducationTimeFormat";
        public int? PotentialEducationTime { get; set; }
        public int? RawEducationTime { get; set; }
        public Boolean HasEducationTimePrecondition { get; set; }

        public static String GetFormattedEducationTime(ItemType itemType, Func<String, String> resourceString, int educationTime)
        {
            if (itemType == ItemType.TrainingTitle)
            {
                return String.Format(resourceString(TRAININGTITLEEDUCATIONTIME), CommonHelper.GetDurationString(educationTime, true));
            }

            return String.Format(resourceString(EDUCATIONTIME), CommonHelper.GetDurationString(educationTime, true));
        }

        /// <summary>
        /// Unlike GetFormattedEducationTime, this passes two numbers, so the training-title pattern
        /// is filled with hours and minutes here rather than with a duration string.
        /// </summary>
        public static String GetEducationTimeToolTip(ItemType itemType, Func<String, String> resourceString, int educationTime)
        {
            var convertedTime = EducationTimeStructure.ConvertEducationTime(educationTime);
            String result;

            if (itemType == ItemType.TrainingTitle)
            {
                result = String.Format(resourceString(TRAININGTITLEEDUCATIONTIME), convertedTime.Hours, convertedTime.Minutes);
            }
            else
            {
                result = String.Format(resourceString(EDUCATIONTIMETOOLTIP), convertedTime.Hours, convertedTime.Minutes);
            }

            return result;
        }

        public class EducationTimeStructure
        {
            public Int32 Hours { get; set; }
            public Int32 Minutes { get; set; }

            /// <summary>
            /// The private constructor means instances come only from ConvertEducationTime.
            /// </summary>
            private EducationTimeStructure() { }

            /// <summary>
            /// Uses integer division and remainder, so 135 gives 2 hours 15 minutes. A negative
            /// input such as -75 gives -1 and -15, because C# truncates toward zero.
            /// </summary>
            public static EducationTimeStructure ConvertEducationTime(int educationTime)
            {
                var result =
                new EducationTimeStructure()
                {
                    Hours = educationTime / 60,
                    Minutes = educationTime % 60
                };
                return result;
            }
        }
    }
}
