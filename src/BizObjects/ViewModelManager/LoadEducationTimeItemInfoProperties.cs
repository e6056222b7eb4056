/*
 * Reads one requalification row for a user, item and version and copies its columns into the
 * education-time tab. When no row is returned, nothing is set.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using WELRODOR.Utils;
using static Veldabex.Web.UI.ViewModel.Tabs.EducationTimeItemInfoTab;

namespace Veldabex.BizObjects.ViewModelManager
{
    [ComVisible(true)]
    public static class LoadEducationTimeItemInfoProperties
    {
        internal static class Columns
        {
            /// <summary>
            /// Column names of the requalification row; several differ from the properties they
            /// feed, for example newcreditPointsSpanMonths feeds ReQualificationMonths.
            /// </summary>
            public const string QUALIFICATIONTYPE = "requalificationPeriodType";
            public const string EDUCATIONTIMESPANMONTHS = "newcreditPointsSpanMonths";
            public const string VERSION = "mainVersion";
            public const string READYFORNEWEDUCATIONTIME = "readyForNewScoreDate";
            public const string LASTSCOREDATE = "lastScoreDate";
            public const string EDUCATIONTIME = "educationTime";
            public const string HASONLYMODULEEDUCATIONTIME = "hasOnlyModuleScoring";
            public const string ADDITIONALEDUCATIONTIMEPEREVENT = "canRescore";
        }

        public static void Load(Guid id, int userId, int? version, Properties props)
        {
            DataRow userItemRequalification = BOCreditPoints.GetUserItemRequalificationInfo(userId, id, version);

            if (userItemRequalification != null)
            {
                // Only the type and the module-only flag use a 0 default; the other fields take
                // whatever GetInt and GetDate return.
                props.ReQualificationType = CommonHelper.GetInt(userItemRequalification[Columns.QUALIFICATIONTYPE], 0);
                props.ReQualificationMonths = CommonHelper.GetInt(userItemRequalification[Columns.EDUCATIONTIMESPANMONTHS]);
                props.ReadyForEducationTime = CommonHelper.GetDate(userItemRequalification[Columns.READYFORNEWEDUCATIONTIME]);
                props.Version = CommonHelper.GetInt(userItemRequalification[Columns.VERSION]);
                // Some fields are assigned directly while others go through SetValue, matching how
                // the tab declares them.
                props.AvailableEducationTime.SetValue(CommonHelper.GetInt(userItemRequalification[Columns.EDUCATIONTIME]));
                props.LastScoreDate = CommonHelper.GetDate(userItemRequalification[Columns.LASTSCOREDATE]);
                // Module-only scoring is true only for the value 1.
                props.HasOnlyModuleScoring = CommonHelper.GetInt(userItemRequalification[Columns.HASONLYMODULEEDUCATIONTIME], 0) == 1;
                // The canRescore column feeds the extra education time per training flag.
                props.AdditionalETForEachTraining.SetValue(CommonHelper.GetBool(userItemRequalification[Columns.ADDITIONALEDUCATIONTIMEPEREVENT]));
            }
        }
    }
}
