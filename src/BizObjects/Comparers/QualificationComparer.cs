/*
 * Provides two shared equality comparers for qualifications, one for the admin view model and one
 * for the data object. The view comparer hands the members both models share to
 * ObjectComparer.ViewComparer. It then adds the code key, the time and period settings, target
 * groups, notifications, assigned items and exchangers. The data comparer checks only nine scalar
 * members with ==. Both comparers resolve identity, nulls and exact runtime type first. Each
 * GetHashCode combines exactly the members its Equals compares.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using WELRODOR.Utils;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Core.DTO;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.Comparers
{
    [ComVisible(true)]
    public static class QualificationComparer
    {
        public static IEqualityComparer<QualificationModel> ViewComparer { get { return ViewModelComparerInstance; } }
        public static IEqualityComparer<Qualification> DataComparer { get { return DataComparerInstance; } }



        private sealed class QualificationModelViewComparer : IEqualityComparer<QualificationModel>
        {
            public bool Equals(QualificationModel x, QualificationModel y)
            {
                bool isEqual;

                // Identity first, so two nulls, or the same instance, count as equal before the
                // null branches can reject them.
                if (ReferenceEquals(x, y))
                {
                    isEqual = true;
                }
                else if (x == null)
                {
                    isEqual = false;
                }
                else if (y == null)
                {
                    isEqual = false;
                }
                else if (x.GetType() != y.GetType())
                {
                    // Runtime types must match exactly, so a derived model never equals a base
                    // model with the same values.
                    isEqual = false;
                }
                else
                {
                    // Shared base members are checked through ObjectComparer.ViewComparer first,
                    // so a mismatch there skips every specific member. Notifications are compared
                    // element by element with QualificationNotificationComparer.ViewComparer
                    // rather than the default equality. The two dictionaries go through
                    // AreDictionariesEqual.
                    isEqual = ObjectComparer.ViewComparer.Equals(x, y) &&
                              ValueEquality.AreStringsEqual(x.CodeKey, y.CodeKey) &&
                              x.MinTime == y.MinTime &&
                              x.MinTimeYearly == y.MinTimeYearly &&
                              x.QualificationPeriodMonths == y.QualificationPeriodMonths &&
                              x.RollingPeriodMonths == y.RollingPeriodMonths &&
                              x.QualificationPeriodBeginning == y.QualificationPeriodBeginning &&
                              x.SaveEducationTimeFromTransitionalYear == y.SaveEducationTimeFromTransitionalYear &&
                              x.UserQualificationPeriodsStarted == y.UserQualificationPeriodsStarted &&
                              ValueEquality.AreListsEqual(x.AssignedTargetGroups, y.AssignedTargetGroups, false) &&
                              ValueEquality.AreListsEqual(x.QualificationNotifications, y.QualificationNotifications, QualificationNotificationComparer.ViewComparer, false) &&
                              ValueEquality.AreDictionariesEqual(x.ItemsAssigned, y.ItemsAssigned) &&
                              ValueEquality.AreDictionariesEqual(x.Exchangers, y.Exchangers);
                }

                return isEqual;
            }

            public int GetHashCode(QualificationModel obj)
            {
                // The hash starts from the base view comparer's hash, matching the delegation in
                // Equals. Numeric and flag members are passed in directly, while the code key and
                // the collections are first reduced to single values by HashUtilities.
                return HashUtilities.CombineHashCodes(
                    ObjectComparer.ViewComparer.GetHashCode(obj),
                    HashUtilities.HashString(obj.CodeKey),
                    obj.MinTime,
                    obj.MinTimeYearly,
                    obj.QualificationPeriodMonths,
                    obj.RollingPeriodMonths,
                    obj.QualificationPeriodBeginning,
                    obj.SaveEducationTimeFromTransitionalYear,
                    obj.UserQualificationPeriodsStarted,
                    HashUtilities.HashEnumerableValues(obj.AssignedTargetGroups),
                    HashUtilities.HashEnumerableValues(obj.ItemsAssigned),
                    HashUtilities.HashDictionaryValues(obj.Exchangers),
                    HashUtilities.HashEnumerableValues(obj.QualificationNotifications)
                );
            }
        }

        private sealed class QualificationDataComparer : IEqualityComparer<Qualification>
        {
            public bool Equals(Qualification x, Qualification y)
            {
                bool isEqual;

                if (ReferenceEquals(x, y))
                {
                    isEqual = true;
                }
                else if (x == null)
                {
                    isEqual = false;
                }
                else if (y == null)
                {
                    isEqual = false;
                }
                else if (x.GetType() != y.GetType())
                {
                    isEqual = false;
                }
                else
                {
                    // Only == over scalar members decides equality. For example, two records with
                    // the same Id whose RollingPeriodMonths are 12 and 24 are unequal.
                    isEqual = x.Id == y.Id &&
                              x.CodeKey == y.CodeKey &&
                              x.MinTime == y.MinTime &&
                              x.MinTimeYearly == y.MinTimeYearly &&
                              x.QualificationPeriodMonths == y.QualificationPeriodMonths &&
                              x.QualificationPeriodBeginning == y.QualificationPeriodBeginning &&
                              x.RollingPeriodMonths == y.RollingPeriodMonths &&
                              x.SaveEducationTimeFromTransitionalYear == y.SaveEducationTimeFromTransitionalYear &&
                              x.UserQualificationPeriodsStarted == y.UserQualificationPeriodsStarted;
                }

                return isEqual;
            }

            public int GetHashCode(Qualification obj)
            {
                // These are the same nine members that Equals compares, though not in the same
                // order. When adding a member to Equals, add it here too, so that equal records
                // keep equal hashes.
                return HashUtilities.CombineHashCodes(
                        obj.Id.GetHashCode(),
                        obj.CodeKey,
                        obj.MinTime,
                        obj.MinTimeYearly,
                        obj.QualificationPeriodMonths,
                        obj.QualificationPeriodBeginning,
                        obj.UserQualificationPeriodsStarted,
                        obj.RollingPeriodMonths,
                        obj.SaveEducationTimeFromTransitionalYear
                    );
            }
        }



        /// <summary>
        /// Both stateless instances are created once by the static initializer, before either
        /// property is first read, and are shared by all callers.
        /// </summary>
        private static readonly IEqualityComparer<QualificationModel> ViewModelComparerInstance = new QualificationModelViewComparer();
        private static readonly IEqualityComparer<Qualification> DataComparerInstance = new QualificationDataComparer();
    }
}
