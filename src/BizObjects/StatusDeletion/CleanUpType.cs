using System.Runtime.InteropServices;

namespace Veldabex.BizObjects.StatusDeletion
{
    /// <summary>
    /// Type of a clean-up run as written to tblCleanUpDailyLog.type.
    /// </summary>
    [ComVisible(true)]
    public enum CleanUpType
    {
        /// <summary>
        /// pre-deletion run of user statuses (the run that archived the status data of tests and their questions);
        /// same value as <see cref="BODailyDeletionLog.DeletionType.PreDeletion"/>
        /// </summary>
        Question = 0
    }
}
