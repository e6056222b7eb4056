/*
 * Provides two shared equality comparers for themes, one for the admin view model and one for the
 * data object. The view comparer hands the shared item members to ItemComparer.ViewComparer. It
 * then compares display size, device, player, completion rules, the status threshold,
 * data-retention and pseudonymisation settings, href and learning details. The data comparer
 * compares the persisted members one by one with ==. Both resolve identity, nulls and exact
 * runtime type before any member is read. Their GetHashCode methods guard nullable and reference
 * members so that hashing a missing value yields a fixed term.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using WELRODOR.Utils;
using Veldabex.Core.DTO;
using Veldabex.Web.Model.AdminTool.ContentManagement;

namespace Veldabex.BizObjects.Comparers
{
    [ComVisible(true)]
    public static class ThemeComparer
    {
        public static IEqualityComparer<ThemeModel> ViewComparer { get { return ViewModelComparerInstance; } }
        public static IEqualityComparer<Theme> DataComparer { get { return DataComparerInstance; } }

        private sealed class ThemeModelViewComparer : IEqualityComparer<ThemeModel>
        {
            public bool Equals(ThemeModel x, ThemeModel y)
            {
                bool isEqual;

                // Same reference, or both null, is equal; it must run before the null checks that
                // follow.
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
                    // Runtime types must match exactly, so a subclass instance never equals a base
                    // instance.
                    isEqual = false;
                }
                else
                {
                    // Base item members are checked first through ItemComparer.ViewComparer, and a
                    // mismatch there skips the rest. Href and LearningObjective go through
                    // AreStringsEqual, while the other members use ==. On nullable numbers, ==
                    // treats null and 0 as different.
                    isEqual = ItemComparer.ViewComparer.Equals(x, y) &&
                              x.InfoUrl == y.InfoUrl &&
                              x.ThemeHeight == y.ThemeHeight &&
                              x.ThemeWidth == y.ThemeWidth &&
                              x.TargetDevice == y.TargetDevice &&
                              x.PlayerId == y.PlayerId &&
                              x.ThemeViewerOptions == y.ThemeViewerOptions &&
                              x.ThemeMustBeComplete == y.ThemeMustBeComplete &&
                              x.TestsMustBePassed == y.TestsMustBePassed &&
                              x.AllExercisesMustBeCorrect == y.AllExercisesMustBeCorrect &&
                              x.StatusThreshold == y.StatusThreshold &&
                              x.KeepScormDataDays == y.KeepScormDataDays &&
                              ValueEquality.AreStringsEqual(x.Href, y.Href) &&
                              x.DoPseudonymiseScormData == y.DoPseudonymiseScormData &&
                              x.LearningDuration == y.LearningDuration &&
                              ValueEquality.AreStringsEqual(x.LearningObjective, y.LearningObjective);
                }

                return isEqual;
            }

            public int GetHashCode(ThemeModel obj)
            {
                // Nullable numbers enter through GetValueOrDefault, so a StatusThreshold of null
                // and one of 0 both contribute 0. This is allowed, because Equals still tells the
                // two apart and unequal objects may share a hash. TargetDevice contributes 0 when
                // null instead of being dereferenced.
                return HashUtilities.CombineHashCodes(ItemComparer.ViewComparer.GetHashCode(obj),
                    obj.ThemeHeight.GetHashCode(),
                    obj.ThemeWidth.GetHashCode(),
                    obj.TargetDevice != null ? obj.TargetDevice.GetHashCode() : 0,
                    obj.PlayerId.GetHashCode(),
                    obj.ThemeViewerOptions.GetHashCode(),
                    obj.ThemeMustBeComplete.GetHashCode(),
                    obj.TestsMustBePassed.GetHashCode(),
                    obj.AllExercisesMustBeCorrect.GetHashCode(),
                    obj.StatusThreshold.GetValueOrDefault(),
                    obj.KeepScormDataDays.GetValueOrDefault(),
                    HashUtilities.HashString(obj.Href),
                    obj.DoPseudonymiseScormData.GetHashCode(),
                    obj.LearningDuration.GetValueOrDefault(),
                    HashUtilities.HashString(obj.LearningObjective)
                );
            }
        }

        private sealed class ThemeDataComparer : IEqualityComparer<Theme>
        {
            public bool Equals(Theme x, Theme y)
            {
                bool isEqual;

                // Identity first, so two nulls or one shared instance are equal before the null
                // branches run.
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
                    // Different runtime types are unequal, even when all compared members match.
                    isEqual = false;
                }
                else
                {
                    // Every persisted member is compared with ==, including import metadata and
                    // the DisplayInEducationOffer_old flag. Two rows with the same Id therefore
                    // differ when only ImportedDate changed. Evaluation stops at the first
                    // mismatch.
                    isEqual = x.Id == y.Id &&
                              x.MandatorId == y.MandatorId &&
                              x.Version == y.Version &&
                              x.Url == y.Url &&
                              x.Published == y.Published &&
                              x.ImportedDate == y.ImportedDate &&
                              x.DisplayInEducationOffer_old == y.DisplayInEducationOffer_old &&
                              x.IsExercise == y.IsExercise &&
                              x.ThemeViewerOptions == y.ThemeViewerOptions &&
                              x.ThemeVersion == y.ThemeVersion &&
                              x.KeepScormDataDays == y.KeepScormDataDays &&
                              x.CalcStatusIncludeCompleted == y.CalcStatusIncludeCompleted &&
                              x.CalcStatusIncludeExercises == y.CalcStatusIncludeExercises &&
                              x.CalcStatusIncludeExams == y.CalcStatusIncludeExams &&
                              x.CalcStatusUseBestValues == y.CalcStatusUseBestValues &&
                              x.StatusThreshold == y.StatusThreshold &&
                              x.Manifest_id == y.Manifest_id &&
                              x.Player_id == y.Player_id &&
                              x.ImportPath == y.ImportPath &&
                              x.ImportedBy_user_id == y.ImportedBy_user_id &&
                              x.TargetDevice == y.TargetDevice &&
                              x.LearningObjective == y.LearningObjective &&
                              x.LearningDuration == y.LearningDuration &&
                              x.ThemeHeight == y.ThemeHeight &&
                              x.ThemeWidth == y.ThemeWidth &&
                              x.DoPseudonymiseScormData == y.DoPseudonymiseScormData &&
                              x.UpdateNotificationMailsending == y.UpdateNotificationMailsending &&
                              x.UpdateNotificationText == y.UpdateNotificationText;
                }

                return isEqual;
            }

            public int GetHashCode(Theme obj)
            {
                // Reference members (Url, ThemeVersion, Manifest_id, Player_id, ImportPath,
                // LearningObjective, UpdateNotificationText) contribute 0 when null, and value
                // members call GetHashCode directly. When adding a member to Equals, add a
                // matching term here.
                return HashUtilities.CombineHashCodes(
                    obj.Id.GetHashCode(),
                    obj.MandatorId.GetHashCode(),
                    obj.Version.GetHashCode(),
                    obj.Url != null ? obj.Url.GetHashCode() : 0,
                    obj.Published.GetHashCode(),
                    obj.ImportedDate.GetHashCode(),
                    obj.DisplayInEducationOffer_old.GetHashCode(),
                    obj.IsExercise.GetHashCode(),
                    obj.ThemeViewerOptions.GetHashCode(),
                    obj.ThemeVersion != null ? obj.ThemeVersion.GetHashCode() : 0,
                    obj.KeepScormDataDays.GetHashCode(),
                    obj.CalcStatusIncludeCompleted.GetHashCode(),
                    obj.CalcStatusIncludeExercises.GetHashCode(),
                    obj.CalcStatusIncludeExams.GetHashCode(),
                    obj.CalcStatusUseBestValues.GetHashCode(),
                    obj.StatusThreshold.GetHashCode(),
                    obj.Manifest_id != null ? obj.Manifest_id.GetHashCode() : 0,
                    obj.Player_id != null ? obj.Player_id.GetHashCode() : 0,
                    obj.ImportPath != null ? obj.ImportPath.GetHashCode() : 0,
                    obj.ImportedBy_user_id.GetHashCode(),
                    obj.TargetDevice.GetHashCode(),
                    obj.LearningObjective != null ? obj.LearningObjective.GetHashCode() : 0,
                    obj.LearningDuration.GetHashCode(),
                    obj.ThemeHeight.GetHashCode(),
                    obj.ThemeWidth.GetHashCode(),
                    obj.DoPseudonymiseScormData.GetHashCode(),
                    obj.UpdateNotificationMailsending.GetHashCode(),
                    obj.UpdateNotificationText != null ? obj.UpdateNotificationText.GetHashCode() : 0
                );
            }
        }



        /// <summary>
        /// Both stateless instances are built once by the static initializer before either property
        /// is first read.
        /// </summary>
        private static readonly IEqualityComparer<ThemeModel> ViewModelComparerInstance = new ThemeModelViewComparer();
        private static readonly IEqualityComparer<Theme> DataComparerInstance = new ThemeDataComparer();
    }
}
