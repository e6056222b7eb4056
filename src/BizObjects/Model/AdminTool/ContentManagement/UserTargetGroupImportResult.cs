/*
 * Collects the outcome of a target group import: the affected users, the names of target groups it
 * created, and assignment and removal counts.
 */
using System;
using System.Collections.Generic;

namespace Veldabex.BizObjects.Model.AdminTool.ContentManagement
{
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class UserTargetGroupImportResult
    {

        public List<UserTargetGroupResultRecord> Users { get; private set; }
        public HashSet<String> NewTargetGroups { get; private set; }
        public int TargetGroupAssignmentCount { get; set; }
        public int TargetGroupRemovalCount { get; set; }

        public UserTargetGroupImportResult()
        {
            Users = new List<UserTargetGroupResultRecord>();
            // Case-insensitive under the current culture, so "Sales" and "sales" count as one new
            // group.
            NewTargetGroups = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
        }
    }
}
