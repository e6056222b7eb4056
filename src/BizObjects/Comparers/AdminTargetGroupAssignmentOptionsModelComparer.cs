/*
 * Supplies one shared equality comparer for target-group assignment option models that matches two
 * models by their option values rather than by reference. The comparer is created once in a static
 * field and handed out through ViewComparer. It keeps no state, so every caller can use the same
 * instance.
 */
using System.Collections.Generic;
using Veldabex.BizObjects.Model.AdminTool;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Comparers {
    public static class AdminTargetGroupAssignmentOptionsModelComparer {
        private static readonly IEqualityComparer<AdminTargetGroupAssignmentOptionsModel>
            ViewModelComparerInstance = new DemoModelViewComparer();

        public static IEqualityComparer<AdminTargetGroupAssignmentOptionsModel> ViewComparer {
            get { return ViewModelComparerInstance; }
        }

        private sealed class DemoModelViewComparer : IEqualityComparer<AdminTargetGroupAssignmentOptionsModel> {
            public bool Equals(AdminTargetGroupAssignmentOptionsModel x, AdminTargetGroupAssignmentOptionsModel y) {
                // A shared reference, including both arguments being null, counts as equal before
                // any property is read.
                if (ReferenceEquals(x, y)) {
                    return true;
                }
                if (x == null) {
                    return false;
                }
                if (y == null) {
                    return false;
                }
                // Objects of different runtime types never match, even when one derives from the
                // other and all compared values agree.
                if (x.GetType() != y.GetType()) {
                    return false;
                }

                return x.CreateTargetGroups == y.CreateTargetGroups &&
                       x.AssignUsers == y.AssignUsers &&
                       x.UnassignUsers == y.UnassignUsers &&
                       x.ExecutionFrequency == y.ExecutionFrequency &&
                       x.EachTime == y.EachTime &&
                       x.DaysOfWeek == y.DaysOfWeek &&
                       x.DayOfMonth == y.DayOfMonth &&
                       x.FirstLast == y.FirstLast &&
                       x.OverrideUserImport == y.OverrideUserImport &&
                       x.OverrideManual == y.OverrideManual;
            }

            /// <summary>
            /// UnassignUsers is compared in Equals but left out of the hash. Equal models still get
            /// equal hash codes, so dictionaries and sets stay correct; only collisions become more
            /// likely.
            /// </summary>
            public int GetHashCode(AdminTargetGroupAssignmentOptionsModel obj) {
                return HashUtilities.CombineHashCodes(obj.CreateTargetGroups, obj.AssignUsers, obj.ExecutionFrequency, obj.EachTime, obj.DaysOfWeek, obj.DayOfMonth, obj.FirstLast, obj.OverrideUserImport, obj.OverrideManual);
            }
        }
    }
}
