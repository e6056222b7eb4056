/*
 * Defines the user record shapes used by target group import. UserRecord holds the shared identity
 * fields. The import record carries the titles read from the input, the DB record pairs a user
 * with one stored group, and the result record gathers a user's groups for display.
 * MiniTargetGroupRecord is a light group reference with a shared comparer that matches groups by
 * title alone.
 */
using System;
using System.Collections.Generic;

namespace Veldabex.BizObjects.Model.AdminTool.ContentManagement
{
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(true)]
    public abstract class UserRecord
    {
        public int? UserId { get; set; }
        public String LoginName { get; set; }
        public String UserFirstName { get; set; }
        public String UserLastName { get; set; }

        protected UserRecord() { }

        protected UserRecord(int? userId, String loginName, String userFirstName, String userLastName)
        {
            UserId = userId;
            LoginName = loginName;
            UserFirstName = userFirstName;
            UserLastName = userLastName;
        }
    }

    [Serializable]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class UserTargetGroupImportRecord : UserRecord
    {
        /// <summary>
        /// Read-only outside the class; the parameterless constructor starts it empty.
        /// </summary>
        public List<string> TargetGroupTitles { get; private set; }
        public bool TargetGroupManager { get; private set; }

        public UserTargetGroupImportRecord()
        {
            TargetGroupTitles = new List<string>();
            TargetGroupManager = false;
        }

        /// <summary>
        /// Imported rows carry only a login name, so the id and names stay null. The given list is
        /// stored as passed, not copied. Only a manager value of exactly 1 gives true; 0, 2 or any
        /// other number gives false.
        /// </summary>
        public UserTargetGroupImportRecord(String loginName, List<String> targetGroupTitles, int targetGroupManager) : base(null, loginName, null, null)
        {
            TargetGroupTitles = targetGroupTitles;
            TargetGroupManager = targetGroupManager == 1;
        }
    }

    [Serializable]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class UserTargetGroupDbRecord : UserRecord
    {

        /// <summary>
        /// A single group per row; a user with several groups appears in several DB records.
        /// </summary>
        public MiniTargetGroupRecord TargetGroup { get; set; }

        public UserTargetGroupDbRecord() { }

        public UserTargetGroupDbRecord(int? userId, string loginName, string userFirstName, string userLastName, MiniTargetGroupRecord targetGroup) : base(userId, loginName, userFirstName, userLastName)
        {
            this.TargetGroup = targetGroup;
        }
    }

    [Serializable]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class UserTargetGroupResultRecord : UserRecord
    {

        /// <summary>
        /// Holds this user's target groups; every constructor except the list-taking one starts it
        /// empty.
        /// </summary>
        public List<MiniTargetGroupRecord> TargetGroups { get; private set; }

        public UserTargetGroupResultRecord()
        {
            TargetGroups = new List<MiniTargetGroupRecord>();
        }

        /// <summary>
        /// Stores the given list itself, so later changes to that list show up here.
        /// </summary>
        public UserTargetGroupResultRecord(int? userId, string loginName, string userFirstName, string userLastName, List<MiniTargetGroupRecord> targetGroups) : base(userId, loginName, userFirstName, userLastName)
        {
            TargetGroups = targetGroups;
        }

        /// <summary>
        /// Copies the user fields from an import record with UserId set to null. The imported
        /// titles are not carried over; groups have to be added separately.
        /// </summary>
        public UserTargetGroupResultRecord(UserTargetGroupImportRecord importRecord) : base(null, importRecord.LoginName, importRecord.UserFirstName, importRecord.UserLastName)
        {
            TargetGroups = new List<MiniTargetGroupRecord>();
        }

        /// <summary>
        /// Copies the user fields and id from a DB record; its TargetGroup is not added to
        /// TargetGroups.
        /// </summary>
        public UserTargetGroupResultRecord(UserTargetGroupDbRecord dbRecord) : base(dbRecord.UserId, dbRecord.LoginName, dbRecord.UserFirstName, dbRecord.UserLastName)
        {
            TargetGroups = new List<MiniTargetGroupRecord>();
        }
    }

    [Serializable]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class MiniTargetGroupRecord
    {

        /// <summary>
        /// One shared comparer instance, usable for HashSet, Distinct and similar calls that should
        /// match groups by title.
        /// </summary>
        public static IEqualityComparer<MiniTargetGroupRecord> TitleComparer { get { return TitleComparerInstance; } }
        private static readonly IEqualityComparer<MiniTargetGroupRecord> TitleComparerInstance = new MiniTargetGroupEqualityComparer();

        public MiniTargetGroupRecord() { }

        public MiniTargetGroupRecord(String targetGroupTitle) { TargetGroupTitle = targetGroupTitle; }

        public MiniTargetGroupRecord(int? targetGroupId, String targetGroupTitle, Guid? ruleId) { TargetGroupId = targetGroupId; TargetGroupTitle = targetGroupTitle; RuleId = ruleId; }

        public int? TargetGroupId { get; set; }
        public String TargetGroupTitle { get; set; }
        public Guid? RuleId { get; set; }
        public bool TargetGroupManager { get; set; }

        /// <summary>
        /// Two records match when they have the same runtime type and titles equal ignoring case
        /// under the current culture. Id, RuleId and the manager flag are ignored, and two null
        /// titles match.
        /// </summary>
        private sealed class MiniTargetGroupEqualityComparer : IEqualityComparer<MiniTargetGroupRecord>
        {
            public bool Equals(MiniTargetGroupRecord x, MiniTargetGroupRecord y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (ReferenceEquals(x, null)) return false;
                if (ReferenceEquals(y, null)) return false;
                if (x.GetType() != y.GetType()) return false;
                return String.Equals(x.TargetGroupTitle, y.TargetGroupTitle, StringComparison.CurrentCultureIgnoreCase);
            }

            public int GetHashCode(MiniTargetGroupRecord obj)
            {
                // Uses the same case-insensitive comparer as Equals, so matching titles hash
                // alike; a null title hashes to 0.
                return (obj.TargetGroupTitle != null ? StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.TargetGroupTitle) : 0);
            }
        }
    }
}
