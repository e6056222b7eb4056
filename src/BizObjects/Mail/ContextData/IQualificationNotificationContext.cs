/*
 * Adds a qualification's actual and target yearly status, its current minimum time and the
 * education-time delta, all as strings.
 */
using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.Mail.ContextData
{
    [ComVisible(true)]
    public interface IQualificationNotificationContext : ICoordinatedMailContext
    {
        string ActualYearlyStatus { get; }

        string TargetYearlyStatus { get; }

        string QualificationCurrentMinTime { get; }

        string DeltaEducationTime { get; }

        /// <summary>
        /// The current and following year are the only numeric members.
        /// </summary>
        int CurrentYear { get; }

        int FollowingYear { get; }

        string Qualification { get; }

        string InternalID { get; }

        string Manager { get; }
    }
}
