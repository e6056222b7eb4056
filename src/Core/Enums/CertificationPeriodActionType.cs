/*
 * Action types within a certification period, numbered 1 to 7, each with a Description naming a
 * ResourceWrapper constant. Because numbering starts at 1, default(CertificationPeriodActionType),
 * which is 0, matches no member.
 */
using System.ComponentModel;
using Veldabex.Core.Resources;

namespace Veldabex.Core.Enums
{
    /// <summary>
    /// Enumerates the different types of actions within a certification period.
    /// </summary>
    public enum CertificationPeriodActionType
    {
        /// <summary>
        /// The numbering runs from admin actions (1 to 3) to a user achievement (4), then two daily
        /// job actions (5 and 6), and ends with the user import job (7).
        /// </summary>
        [Description(ResourceWrapper.ResourceValueCertificationPeriodActionTypeAdminSetBeginPeriod)]
        AdminSetBeginPeriod = 1,

        [Description(ResourceWrapper.ResourceValueCertificationPeriodActionTypeAdminSetCertificationPeriod)]
        AdminSetCertificationPeriod = 2,

        [Description(ResourceWrapper.ResourceValueCertificationPeriodActionTypeAdminAssignedItem)]
        AdminAssignedItem = 3,

        [Description(ResourceWrapper.ResourceValueCertificationPeriodActionTypeUserAchievedGreenStatus)]
        UserAchievedGreenStatus = 4,

        [Description(ResourceWrapper.ResourceValueCertificationPeriodActionTypeDailyJobCertificationPeriod)]
        DailyJobCertificationPeriod = 5,

        [Description(ResourceWrapper.ResourceValueCertificationPeriodActionTypeDailyJobExpiredItem)]
        DailyJobExpiredItem = 6,

        [Description(ResourceWrapper.ResourceValueCertificationPeriodActionTypeUserImportJobAssignedItem)]
        UserImportJobAssignedItem = 7
    }
}
