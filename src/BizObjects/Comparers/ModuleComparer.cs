/*
 * Provides two shared equality comparers for modules: one for the Module data object and one for
 * the ModuleModel used by the admin content views. Each checks identity, null and runtime type
 * first. It then compares a long chain of fields with the ValueEquality helpers for strings,
 * nullable ints and nullable Guids, and builds a hash from the same fields through
 * HashUtilities.CombineHashCodes. The view comparer also reuses ItemComparer.ViewComparer and
 * compares the nested assigned items and the two assignment dictionaries. A field added to one
 * method should be added to its partner, so that equal objects keep equal hashes.
 */
using System.Collections.Generic;
using WELRODOR.Utils;
using Veldabex.BizObjects.Comparers;
using Veldabex.Core.DTO;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.Comparers
{
    public static class ModuleComparer
    {
        public static IEqualityComparer<Module> DataComparer
        {
            get
            {
                return DataComparerInstance;
            }
        }

        public static IEqualityComparer<ModuleModel> ViewComparer
        {
            get
            {
                return ViewModelComparerInstance;
            }
        }

        /// <summary>
        /// Both instances are built once with the class and hold no state, so every caller of the
        /// properties shares them.
        /// </summary>
        private static readonly IEqualityComparer<Module> DataComparerInstance = new ModuleDataComparer();
        private static readonly IEqualityComparer<ModuleModel> ViewModelComparerInstance = new ModuleModelViewComparer();

        /// <summary>
        /// Compares the Module data object field by field; two modules are equal only when every
        /// listed field matches.
        /// </summary>
        private sealed class ModuleDataComparer : IEqualityComparer<Module>
        {
            public bool Equals(Module x, Module y)
            {
                // The same reference, or two nulls, is equal; exactly one null is not; different
                // runtime types never match.
                if (ReferenceEquals(x, y)) return true;
                if (ReferenceEquals(x, null)) return false;
                if (ReferenceEquals(y, null)) return false;
                if (x.GetType() != y.GetType()) return false;

                // The chain stops at the first differing field. Unlike the view comparer, it
                // includes MandatorId and CountAllTrainingTitlesForStatus, and it leaves out
                // Version and the assignment collections.
                return x.MandatorId == y.MandatorId &&
                       ValueEquality.AreStringsEqual(x.Target, y.Target) &&
                       ValueEquality.AreStringsEqual(x.Participants, y.Participants) &&
                       ValueEquality.AreStringsEqual(x.CourseUnits, y.CourseUnits) &&
                       ValueEquality.AreStringsEqual(x.Trainers, y.Trainers) &&
                       x.IsCurriculum == y.IsCurriculum &&
                       x.TimeRestrictionType == y.TimeRestrictionType &&
                       x.AvailableFrom == y.AvailableFrom &&
                       x.AvailableTo == y.AvailableTo &&
                       x.ShowInAppointments == y.ShowInAppointments &&
                       x.NotificationEnabled == y.NotificationEnabled &&
                       x.AvailabilityNotificationEnabled == y.AvailabilityNotificationEnabled &&
                       ValueEquality.AreNullableIntsEqual(x.NotificationStartWeeks, y.NotificationStartWeeks) &&
                       ValueEquality.AreNullableIntsEqual(x.RepeatNotificationInWeeks, y.RepeatNotificationInWeeks) &&
                       ValueEquality.AreNullableIntsEqual(x.NotificationEndWeeks, y.NotificationEndWeeks) &&
                       x.ScoringMode == y.ScoringMode &&
                       x.SortOrder == y.SortOrder &&
					   x.AddItemScoreToModuleScore == y.AddItemScoreToModuleScore &&
					   x.AvailableFromWeeks == y.AvailableFromWeeks &&
					   x.AvailableToWeeks == y.AvailableToWeeks &&
                       x.CountAllTrainingTitlesForStatus == y.CountAllTrainingTitlesForStatus &&
                       x.ViewMode == y.ViewMode &&
                       x.LearningPathBackgroundType == y.LearningPathBackgroundType &&
                       ValueEquality.AreNullableGuidsEqual(x.ChatId, y.ChatId);
            }

            /// <summary>
            /// Nullable week counts are hashed through GetValueOrDefault, so null and 0 give the
            /// same value. This only adds collisions, because equal objects still hash alike. A
            /// nullable ChatId with no value hashes to 0.
            /// </summary>
            public int GetHashCode(Module obj)
            {
                return HashUtilities.CombineHashCodes(
                    obj.MandatorId.GetHashCode(),
                    HashUtilities.HashString(obj.Target),
                    HashUtilities.HashString(obj.Participants),
                    HashUtilities.HashString(obj.CourseUnits),
                    HashUtilities.HashString(obj.Trainers),
                    obj.IsCurriculum,
                    obj.TimeRestrictionType.GetHashCode(),
                    obj.AvailableFrom.GetHashCode(),
                    obj.AvailableTo.GetHashCode(),
                    obj.ShowInAppointments,
                    obj.NotificationEnabled,
                    obj.AvailabilityNotificationEnabled,
                    obj.NotificationStartWeeks.GetValueOrDefault(),
                    obj.RepeatNotificationInWeeks.GetValueOrDefault(),
                    obj.NotificationEndWeeks.GetValueOrDefault(),
                    obj.ScoringMode.GetHashCode(),
                    obj.SortOrder,
					obj.AddItemScoreToModuleScore,
					obj.CountAllTrainingTitlesForStatus,
					obj.AvailableFromWeeks,
					obj.AvailableToWeeks,
					obj.ViewMode.GetHashCode(),
                    obj.LearningPathBackgroundType.GetHashCode(),
                    obj.ChatId.GetHashCode());
            }
        }

        /// <summary>
        /// Compares the module view model. The order of fields in Equals need not match the order
        /// in GetHashCode, but the set of fields should stay in step.
        /// </summary>
        private sealed class ModuleModelViewComparer : IEqualityComparer<ModuleModel>
        {
            public bool Equals(ModuleModel x, ModuleModel y)
            {
                // The same reference or two nulls is equal; one null, or differing runtime types,
                // is not.
                if (ReferenceEquals(x, y)) return true;
                if (ReferenceEquals(x, null)) return false;
                if (ReferenceEquals(y, null)) return false;
                if (x.GetType() != y.GetType()) return false;

                // Fields checked by the item view comparer are tested first, so a difference there
                // returns false before any module-specific field is read.
                if(!ItemComparer.ViewComparer.Equals(x, y))
                    return false;

                // ItemsAssigned is compared with ModuleItemComparer.DataComparer and a true flag
                // passed to AreListsEqual. EduOfferAssignments and QualificationAssignments go
                // through AreDictionariesEqual with no explicit comparer.
                return      ValueEquality.AreStringsEqual(x.Target, y.Target) &&
                            ValueEquality.AreStringsEqual(x.Participants, y.Participants) &&
                            ValueEquality.AreStringsEqual(x.CourseUnits, y.CourseUnits) &&
                            ValueEquality.AreStringsEqual(x.Trainers, y.Trainers) &&
                            x.IsCurriculum == y.IsCurriculum &&
                            x.TimeRestrictionType == y.TimeRestrictionType &&
                            x.AvailableFrom == y.AvailableFrom &&
                            x.AvailableTo == y.AvailableTo &&
                            x.ShowInAppointments == y.ShowInAppointments &&
                            x.NotificationEnabled == y.NotificationEnabled &&
                            x.AvailabilityNotificationEnabled == y.AvailabilityNotificationEnabled &&
                            ValueEquality.AreNullableIntsEqual(x.NotificationStartWeeks, y.NotificationStartWeeks) &&
                            ValueEquality.AreNullableIntsEqual(x.RepeatNotificationInWeeks, y.RepeatNotificationInWeeks) &&
                            ValueEquality.AreNullableIntsEqual(x.NotificationEndWeeks, y.NotificationEndWeeks) &&
                            x.ScoringMode == y.ScoringMode &&
                            x.SortOrder == y.SortOrder &&
							x.AddItemScoreToModuleScore == y.AddItemScoreToModuleScore &&
							x.AvailableFromWeeks == y.AvailableFromWeeks &&
							x.AvailableToWeeks == y.AvailableToWeeks &&
							ValueEquality.AreNullableIntsEqual(x.Version, y.Version) &&
                            x.ViewMode == y.ViewMode &&
                            x.LearningPathBackgroundType == y.LearningPathBackgroundType &&
							ValueEquality.AreListsEqual(x.ItemsAssigned, y.ItemsAssigned, ModuleItemComparer.DataComparer, true) &&
							ValueEquality.AreDictionariesEqual(x.EduOfferAssignments, y.EduOfferAssignments) &&
                            ValueEquality.AreNullableGuidsEqual(x.ChatId, y.ChatId) &&
							ValueEquality.AreDictionariesEqual(x.QualificationAssignments, y.QualificationAssignments);
            }

            /// <summary>
            /// Starts from the item view comparer's hash of the same object, then folds in the
            /// module fields and hashes of the three collections built with HashEnumerableValues. A
            /// null Version contributes 0 through GetValueOrDefault.
            /// </summary>
            public int GetHashCode(ModuleModel obj)
            {
                return HashUtilities.CombineHashCodes(
                    ItemComparer.ViewComparer.GetHashCode(obj),
                    HashUtilities.HashString(obj.Target),
                    HashUtilities.HashString(obj.Participants),
                    HashUtilities.HashString(obj.CourseUnits),
                    HashUtilities.HashString(obj.Trainers),
                    obj.IsCurriculum,
                    obj.TimeRestrictionType.GetHashCode(),
                    obj.AvailableFrom.GetHashCode(),
                    obj.AvailableTo.GetHashCode(),
                    obj.ShowInAppointments,
                    obj.NotificationEnabled,
                    obj.AvailabilityNotificationEnabled,
                    obj.NotificationStartWeeks.GetValueOrDefault(),
                    obj.RepeatNotificationInWeeks.GetValueOrDefault(),
                    obj.NotificationEndWeeks.GetValueOrDefault(),
                    obj.ScoringMode.GetHashCode(),
                    obj.SortOrder,
					obj.AddItemScoreToModuleScore,
					obj.AvailableFromWeeks,
					obj.AvailableToWeeks,
					obj.ViewMode.GetHashCode(),
                    obj.LearningPathBackgroundType.GetHashCode(),
                    obj.Version.GetValueOrDefault(),
					HashUtilities.HashEnumerableValues(obj.ItemsAssigned),
					HashUtilities.HashEnumerableValues(obj.EduOfferAssignments),
					HashUtilities.HashEnumerableValues(obj.QualificationAssignments),
                    obj.ChatId.GetHashCode()
                );
            }
        }
    }
}
