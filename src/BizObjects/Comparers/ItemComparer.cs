/*
 * Provides three reusable equality comparers for items, each pairing an Equals that checks member
 * by member with a GetHashCode built from the same members, so items can serve as keys in
 * hash-based collections or be checked for differences. Two of them compare the ItemModel view
 * model and one compares the Item data object. Each comparer is created once in a static field and
 * handed out through a static property, so all callers share it. Every Equals follows the same
 * order: same reference, null on either side, exact runtime type, then a chain of member
 * comparisons that stops at the first difference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using static Veldabex.BizObjects.BOContacts;
using Veldabex.Core.DTO;
using Veldabex.Core.Enums;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using WELRODOR.Utils;
using static WELRODOR.Utils.HashUtilities;

namespace Veldabex.BizObjects.Comparers {
   /// <summary>
   /// Static holder with no instance state; ComVisible marks the type as visible to COM interop.
   /// </summary>
   [ComVisible(true)]
   public static class ItemComparer {
      /// <summary>
      /// Compares ItemModel instances on the widest set of members in this class, including Title,
      /// TitleForLearners, Tag, Tag2, ModifiedData and SelectedOUsForEduCatalog, which the copy
      /// comparer leaves out.
      /// </summary>
      public static IEqualityComparer<ItemModel> ViewComparer {
         // Returns the shared instance; static field initializers run before the first access to a
         // static member, so this getter never sees an unset field.
         get { return ViewModelComparerInstance; }
      }
      /// <summary>
      /// Compares Item data objects, including the audit members Created, CreatedBy, Modified and
      /// ModifiedBy, plus OwnerId, RightGlobal, ContactId and Version, but no assignment
      /// dictionaries or lists.
      /// </summary>
      public static IEqualityComparer<Item> DataComparer {
         // One instance serves all callers; ItemDataComparer has no fields, so a result never
         // depends on earlier calls.
         get { return DataComparerInstance; }
      }
      /// <summary>
      /// Compares ItemModel instances like ViewComparer but without Title, TitleForLearners, Tag,
      /// Tag2, ModifiedData and SelectedOUsForEduCatalog, so two models that differ only in those
      /// six members compare equal.
      /// </summary>
      public static IEqualityComparer<ItemModel> ModelCopyComparer => ModelCopyComparerInstance;

      // create an instance for reuse
      private static readonly IEqualityComparer<ItemModel> ViewModelComparerInstance = new ItemModelViewComparer();
      /// <summary>
      /// Typed as the interface so callers cannot reach the private concrete class; readonly keeps
      /// the same instance for the life of the application domain.
      /// </summary>
      private static readonly IEqualityComparer<Item> DataComparerInstance = new ItemDataComparer();
      /// <summary>
      /// The concrete ItemModelCopyComparer class is public, unlike the other two, so code may also
      /// create its own instances; this field holds the shared one.
      /// </summary>
      private static readonly IEqualityComparer<ItemModel> ModelCopyComparerInstance = new ItemModelCopyComparer();

      /// <summary>
      /// Equals and GetHashCode read the same members, which keeps the rule that equal models give
      /// equal hash codes; adding a member to one method but not the other can make dictionary and
      /// hash set lookups miss entries.
      /// </summary>
      private sealed class ItemModelViewComparer : IEqualityComparer<ItemModel> {
         /// <summary>
         /// Cached contact comparer used by both Equals and GetHashCode, so ContactInformation is
         /// compared through ContactComparer.DataComparer rather than by reference.
         /// </summary>
         private IEqualityComparer<Contact> _contactDataComparer = ContactComparer.DataComparer;

         #region IEqualityComparer<ItemModel> Members
         /// <summary>
         /// Returns true only when every listed member matches; nested values are delegated to the
         /// authorization, annotation and contact comparers and to the ValueEquality helpers.
         /// </summary>
         public bool Equals(ItemModel x, ItemModel y) {
            // Also true when both arguments are null, so two nulls count as equal.
            if (ReferenceEquals(x, y)) return true;
            // Reached only when the references differ, so a null here means exactly one side is
            // null.
            if (x == null) return false;
            if (y == null) return false;
            // Exact runtime type must match: an instance of a subclass never equals a plain
            // ItemModel with the same values, which keeps Equals symmetric.
            if (x.GetType() != y.GetType()) return false;
            // Joined with && so evaluation stops at the first difference; most string and flag
            // checks come first and the four assignment dictionaries last.
            // BOAnnotations.ViewComparer receives the whole models, not a single member, and
            // Authorization and ContactInformation go to their own comparers.
            return ValueEquality.AreStringsEqual(x.Title, y.Title) &&
                   ValueEquality.AreStringsEqual(x.TitleForLearners, y.TitleForLearners) &&
                   ValueEquality.AreStringsEqual(x.Description, y.Description) &&
                   ValueEquality.AreStringsEqual(x.Tag, y.Tag) &&
                   ValueEquality.AreStringsEqual(x.Tag2, y.Tag2) &&
                   x.IsLinkGenerated == y.IsLinkGenerated &&
                   x.IsInfoLinkGenerated == y.IsInfoLinkGenerated &&
                   x.IsVisibleInEducationCard == y.IsVisibleInEducationCard &&
                   x.EducationTime == y.EducationTime &&
                   ValueEquality.AreNullableGuidsEqual(x.CertificateId, y.CertificateId) &&
                   ValueEquality.AreNullableIntsEqual(x.LearningTypeId, y.LearningTypeId) &&
                   ValueEquality.AreStringsEqual(x.LearningContent, y.LearningContent) &&
                   // overrides
                   ValueEquality.AreNullableIntsEqual(x.StatusOverrideSpanMonths,
                      y.StatusOverrideSpanMonths) &&
                   ValueEquality.AreNullableIntsEqual(x.StatusOverrideInitialSpanMonths,
                      y.StatusOverrideInitialSpanMonths) &&
                   ValueEquality.AreNullableIntsEqual(x.StatusOverrideAlertSpanMonths,
                      y.StatusOverrideAlertSpanMonths) &&
                   ValueEquality.AreNullableIntsEqual(x.StatusOverride2ndAlertSpanWeeks,
                      y.StatusOverride2ndAlertSpanWeeks) &&
                   ValueEquality.AreListsEqual(x.RecertificationExcludedTargetGroups,
                      y.RecertificationExcludedTargetGroups, false) &&
                   ValueEquality.AreNullableIntsEqual(x.RequalificationPeriodType, y.RequalificationPeriodType) &&
                   ValueEquality.AreNullableIntsEqual(x.RequalificationSpanMonths, y.RequalificationSpanMonths) &&
                   x.ModifiedData.Equals(y.ModifiedData) &&
                   x.CanRescore == y.CanRescore &&
                   x.HasEducationTimePrecondition == y.HasEducationTimePrecondition &&
                   ValueEquality.AreNullableGuidsEqual(x.FirstReminderVariantTemplateId,
                      y.FirstReminderVariantTemplateId) &&
                   ValueEquality.AreNullableGuidsEqual(x.SecondReminderVariantTemplateId,
                      y.SecondReminderVariantTemplateId) &&
                   ValueEquality.AreNullableGuidsEqual(x.ExpirationReminderVariantTemplateId,
                      y.ExpirationReminderVariantTemplateId) &&
                   ValueEquality.AreNullableGuidsEqual(x.BeginReminderVariantTemplateId,
                      y.BeginReminderVariantTemplateId) &&
                   x.ItemType == y.ItemType &&
                   ValueEquality.AreNullableGuidsEqual(x.ImageFileId, y.ImageFileId) &&
                   AuthorizationComparer.ViewComparer.Equals(x.Authorization, y.Authorization) &&
                   BOAnnotations.ViewComparer.Equals(x, y) &&
                   ValueEquality.AreStringsEqual(x.TrainerInfo, y.TrainerInfo) &&
                   x.IsRateable == y.IsRateable &&
                   x.ShowRatingFromOthers == y.ShowRatingFromOthers &&
                   x.IsAvailableForEduCatalog == y.IsAvailableForEduCatalog &&
                   x.IsRestrictedByTargetGroup == y.IsRestrictedByTargetGroup &&
                   ValueEquality.AreDictionariesEqual(x.SelectedTargetGroups, y.SelectedTargetGroups) &&
                   ValueEquality.AreListsEqual(x.SelectedOUsForEduCatalog, y.SelectedOUsForEduCatalog, false) &&
                   ValueEquality.AreNullableDecimalsEqual(x.Costs, y.Costs) &&
                   ValueEquality.AreStringsEqual(x.CancellationPolicy, y.CancellationPolicy) &&
                   ValueEquality.AreStringsEqual(x.Requirements, y.Requirements) &&
                   x.IsPermissionRequired == y.IsPermissionRequired &&
                   ValueEquality.AreNullableIntsEqual(x.MaximumParticipants, y.MaximumParticipants) &&
                   _contactDataComparer.Equals(x.ContactInformation, y.ContactInformation) &&
                   ValueEquality.AreListsEqual(x.ExcludedRatingCategories, y.ExcludedRatingCategories, false) &&
                   ValueEquality.AreNullableIntsEqual(x.DeleteAfterYears, y.DeleteAfterYears) &&
                   ValueEquality.AreNullableIntsEqual(x.RatingReminderWeeks, y.RatingReminderWeeks) &&
                   x.CertificationType == y.CertificationType &&
                   x.CertYearlyInterval == y.CertYearlyInterval &&
                   x.CertYearlyStartYear == y.CertYearlyStartYear &&
                   x.ManagerFirstReminderNotificationVariantId ==
                   y.ManagerFirstReminderNotificationVariantId &&
                   x.ManagerFirstReminderNotificationRecipients == y.ManagerFirstReminderNotificationRecipients &&
                   x.ManagerSecondReminderNotificationVariantId ==
                   y.ManagerSecondReminderNotificationVariantId &&
                   x.ManagerSecondReminderNotificationRecipients == y.ManagerSecondReminderNotificationRecipients &&
                   ValueEquality.AreStringsEqual(x.ContentOwner, y.ContentOwner) &&
                   ValueEquality.AreStringsEqual(x.InfoUrl, y.InfoUrl) &&
                   ValueEquality.AreDictionariesEqual(x.ModuleAssignments, y.ModuleAssignments) &&
                   ValueEquality.AreDictionariesEqual(x.OriginalModuleAssignments, y.OriginalModuleAssignments) &&
                   ValueEquality.AreDictionariesEqual(x.QualificationAssignments, y.QualificationAssignments) &&
                   ValueEquality.AreDictionariesEqual(x.TopicAreaAssignments, y.TopicAreaAssignments);
         }

         /// <summary>
         /// Combines one value per member compared in Equals. Nullable numbers go through
         /// GetValueOrDefault, so a null StatusOverrideSpanMonths and an explicit 0 both add 0
         /// while 12 adds 12; such models only share a bucket and Equals still tells them apart or
         /// not. obj must not be null, since its members are read directly.
         /// </summary>
         public int GetHashCode(ItemModel obj) {
            // Argument order follows Equals; CombineHashCodes and the Hash helpers come from the
            // statically imported HashUtilities. Nullable Guids with no value add 0, collections
            // are passed whole to HashEnumerableValues, HashArrayValues or HashDictionaryValues,
            // and SelectedOUsForEduCatalog and ExcludedRatingCategories are first copied with
            // ToArray.
            return CombineHashCodes(
               HashString(obj.Title),
               HashString(obj.TitleForLearners),
               HashString(obj.Description),
               HashString(obj.Tag),
               HashString(obj.Tag2),
               obj.IsLinkGenerated,
               obj.IsInfoLinkGenerated,
               obj.IsVisibleInEducationCard,
               obj.EducationTime,
               obj.CertificateId.HasValue ? obj.CertificateId.GetHashCode() : 0,
               obj.LearningTypeId.GetValueOrDefault(),
               HashString(obj.LearningContent),
               obj.StatusOverrideSpanMonths.GetValueOrDefault(),
               obj.StatusOverrideInitialSpanMonths.GetValueOrDefault(),
               obj.StatusOverrideAlertSpanMonths.GetValueOrDefault(),
               obj.StatusOverride2ndAlertSpanWeeks.GetValueOrDefault(),
               HashEnumerableValues(obj.RecertificationExcludedTargetGroups),
               obj.RequalificationPeriodType.GetValueOrDefault(),
               obj.RequalificationSpanMonths.GetValueOrDefault(),
               obj.ModifiedData != null ? obj.ModifiedData.GetHashCode() : 0,
               obj.CanRescore.GetHashCode(),
               obj.HasEducationTimePrecondition.GetHashCode(),
               obj.FirstReminderVariantTemplateId.GetHashCode(),
               obj.SecondReminderVariantTemplateId.GetHashCode(),
               obj.ExpirationReminderVariantTemplateId.GetHashCode(),
               obj.BeginReminderVariantTemplateId.GetHashCode(),
               obj.ItemType,
               obj.ImageFileId.HasValue ? obj.ImageFileId.GetHashCode() : 0,
               AuthorizationComparer.ViewComparer.GetHashCode(obj.Authorization),
               BOAnnotations.ViewComparer.GetHashCode(obj),
               HashString(obj.TrainerInfo),
               obj.IsRateable,
               obj.ShowRatingFromOthers,
               obj.IsAvailableForEduCatalog.GetHashCode(),
               obj.IsRestrictedByTargetGroup.GetHashCode(),
               HashDictionaryValues(obj.SelectedTargetGroups),
               HashArrayValues(obj.SelectedOUsForEduCatalog.ToArray()),
               obj.Costs.GetHashCode(),
               HashString(obj.CancellationPolicy),
               HashString(obj.Requirements),
               obj.IsPermissionRequired.GetHashCode(),
               obj.MaximumParticipants.GetValueOrDefault(),
               _contactDataComparer.GetHashCode(obj.ContactInformation),
               HashArrayValues(obj.ExcludedRatingCategories.ToArray()),
               obj.DeleteAfterYears.GetHashCode(),
               obj.RatingReminderWeeks.GetHashCode(),
               obj.CertificationType.GetHashCode(),
               obj.CertYearlyInterval.GetValueOrDefault(),
               obj.CertYearlyStartYear.GetValueOrDefault(),
               obj.ManagerFirstReminderNotificationVariantId.GetHashCode(),
               HashNullableEnum(obj.ManagerFirstReminderNotificationRecipients),
               obj.ManagerSecondReminderNotificationVariantId.GetHashCode(),
               HashNullableEnum(obj.ManagerSecondReminderNotificationRecipients),
               HashString(obj.ContentOwner),
               HashString(obj.InfoUrl),
               HashDictionaryValues(obj.ModuleAssignments),
               HashDictionaryValues(obj.OriginalModuleAssignments),
               HashDictionaryValues(obj.QualificationAssignments),
               HashDictionaryValues(obj.TopicAreaAssignments));
         }

         #endregion
      }

      /// <summary>
      /// Unlike the model comparers, refers to related data by key (ContactId, ItemTypeId) instead
      /// of through other comparers, and includes Version and the created and modified stamps, so
      /// the same item with a different Modified value does not compare equal.
      /// </summary>
      private sealed class ItemDataComparer : IEqualityComparer<Item> {
         #region IEqualityComparer<Item> Members
         public bool Equals(Item x, Item y) {
            // Same guard order as the view comparer: identical references, including two nulls,
            // are equal.
            if (ReferenceEquals(x, y)) return true;
            if (x == null) return false;
            if (y == null) return false;
            // Exact runtime type check; an instance of a subclass of Item never equals a plain
            // Item.
            if (x.GetType() != y.GetType()) return false;
            // Nullable members such as the reminder template ids, ImageFileId and
            // CertYearlyInterval use the lifted == operator, which treats two nulls as equal and a
            // null against a value as different. Only scalar members are compared here.
            return ValueEquality.AreStringsEqual(x.Title, y.Title) &&
                   ValueEquality.AreStringsEqual(x.TitleForLearners, y.TitleForLearners) &&
                   ValueEquality.AreStringsEqual(x.Description, y.Description) &&
                   ValueEquality.AreStringsEqual(x.Tag, y.Tag) &&
                   ValueEquality.AreStringsEqual(x.Tag2, y.Tag2) &&
                   x.IsLinkGenerated == y.IsLinkGenerated &&
                   x.IsInfoLinkGenerated == y.IsInfoLinkGenerated &&
                   x.IsVisibleInEducationCard == y.IsVisibleInEducationCard &&
                   x.EducationTime == y.EducationTime &&
                   ValueEquality.AreNullableGuidsEqual(x.CertificateId, y.CertificateId) &&
                   ValueEquality.AreNullableIntsEqual(x.LearningTypeId, y.LearningTypeId) &&
                   ValueEquality.AreStringsEqual(x.LearningContent, y.LearningContent) &&
                   // overrides
                   ValueEquality.AreNullableIntsEqual(x.OverrideSpanMonths, y.OverrideSpanMonths) &&
                   ValueEquality.AreNullableIntsEqual(x.OverrideInitialMonths, y.OverrideInitialMonths) &&
                   ValueEquality.AreNullableIntsEqual(x.OverrideAlertSpanMonths, y.OverrideAlertSpanMonths) &&
                   ValueEquality.AreNullableIntsEqual(x.Override2ndAlertSpanWeeks, y.Override2ndAlertSpanWeeks) &&
                   ValueEquality.AreNullableIntsEqual(x.RequalificationPeriodType, y.RequalificationPeriodType) &&
                   ValueEquality.AreNullableIntsEqual(x.RequalificationSpanMonths, y.RequalificationSpanMonths) &&
                   x.RightGlobal == y.RightGlobal &&
                   x.OwnerId == y.OwnerId &&
                   x.Modified == y.Modified &&
                   ValueEquality.AreStringsEqual(x.ModifiedBy, y.ModifiedBy) &&
                   x.Created == y.Created &&
                   ValueEquality.AreStringsEqual(x.CreatedBy, y.CreatedBy) &&
                   x.CanRescore == y.CanRescore &&
                   x.HasEducationTimePrecondition == y.HasEducationTimePrecondition &&
                   x.FirstReminderVariantTemplateId == y.FirstReminderVariantTemplateId &&
                   x.SecondReminderVariantTemplateId == y.SecondReminderVariantTemplateId &&
                   x.ExpirationReminderVariantTemplateId == y.ExpirationReminderVariantTemplateId &&
                   x.BeginReminderVariantTemplateId == y.BeginReminderVariantTemplateId &&
                   x.ImageFileId == y.ImageFileId &&
                   x.ItemTypeId == y.ItemTypeId &&
                   ValueEquality.AreStringsEqual(x.TrainerInfo, y.TrainerInfo) &&
                   x.IsRateable == y.IsRateable &&
                   x.ShowRatingFromOthers == y.ShowRatingFromOthers &&
                   x.IsAvailableForEduCatalog == y.IsAvailableForEduCatalog &&
                   x.IsRestrictedByTargetGroup == y.IsRestrictedByTargetGroup &&
                   ValueEquality.AreNullableDecimalsEqual(x.Costs, y.Costs) &&
                   ValueEquality.AreStringsEqual(x.CancellationPolicy, y.CancellationPolicy) &&
                   ValueEquality.AreStringsEqual(x.Requirements, y.Requirements) &&
                   x.ContactId == y.ContactId &&
                   x.IsPermissionRequired == y.IsPermissionRequired &&
                   ValueEquality.AreNullableIntsEqual(x.MaximumParticipants, y.MaximumParticipants) &&
                   x.Version == y.Version &&
                   ValueEquality.AreNullableIntsEqual(x.DeleteAfterYears, y.DeleteAfterYears) &&
                   ValueEquality.AreNullableIntsEqual(x.RatingReminderWeeks, y.RatingReminderWeeks) &&
                   x.CertificationType == y.CertificationType &&
                   x.CertYearlyInterval == y.CertYearlyInterval && // nullable values
                   x.CertYearlyStartYear == y.CertYearlyStartYear &&
                   x.ManagerFirstReminderNotificationVariantId == y.ManagerFirstReminderNotificationVariantId &&
                   x.ManagerFirstReminderNotificationRecipients == y.ManagerFirstReminderNotificationRecipients &&
                   x.ManagerSecondReminderNotificationVariantId == y.ManagerSecondReminderNotificationVariantId &&
                   x.ManagerSecondReminderNotificationRecipients == y.ManagerSecondReminderNotificationRecipients &&
                   ValueEquality.AreStringsEqual(x.ContentOwner, y.ContentOwner) &&
                   ValueEquality.AreStringsEqual(x.InfoUrl, y.InfoUrl);
         }

         /// <summary>
         /// Hashes the same members Equals reads, in the same order. OwnerId, ItemTypeId and
         /// Version are passed as they are, while Created and Modified add their own hash codes, so
         /// two items differing only in a timestamp usually hash apart. obj must not be null.
         /// </summary>
         public int GetHashCode(Item obj) {
            // Optional counts such as OverrideSpanMonths add their value or 0, so null and 0 hash
            // alike; ContactId, CertificateId and the reminder ids rely on Nullable GetHashCode or
            // an explicit check, both giving 0 when no value is set.
            return CombineHashCodes(
               HashString(obj.Title),
               HashString(obj.TitleForLearners),
               HashString(obj.Description),
               HashString(obj.Tag),
               HashString(obj.Tag2),
               obj.IsLinkGenerated,
               obj.IsInfoLinkGenerated,
               obj.IsVisibleInEducationCard,
               obj.EducationTime,
               obj.CertificateId.HasValue ? obj.CertificateId.GetHashCode() : 0,
               obj.LearningTypeId.GetValueOrDefault(),
               HashString(obj.LearningContent),
               obj.OverrideSpanMonths.GetValueOrDefault(),
               obj.OverrideInitialMonths.GetValueOrDefault(),
               obj.OverrideAlertSpanMonths.GetValueOrDefault(),
               obj.Override2ndAlertSpanWeeks.GetValueOrDefault(),
               obj.RequalificationPeriodType.GetValueOrDefault(),
               obj.RequalificationSpanMonths.GetValueOrDefault(),
               obj.RightGlobal.GetHashCode(),
               obj.OwnerId,
               obj.Modified.GetHashCode(),
               HashString(obj.ModifiedBy),
               obj.Created.GetHashCode(),
               HashString(obj.CreatedBy),
               obj.CanRescore.GetHashCode(),
               obj.HasEducationTimePrecondition.GetHashCode(),
               obj.FirstReminderVariantTemplateId.GetHashCode(),
               obj.SecondReminderVariantTemplateId.GetHashCode(),
               obj.ExpirationReminderVariantTemplateId.GetHashCode(),
               obj.BeginReminderVariantTemplateId.GetHashCode(),
               obj.ImageFileId.HasValue ? obj.ImageFileId.GetHashCode() : 0,
               obj.ItemTypeId,
               HashString(obj.TrainerInfo),
               obj.IsRateable,
               obj.ShowRatingFromOthers,
               obj.IsAvailableForEduCatalog.GetHashCode(),
               obj.IsRestrictedByTargetGroup.GetHashCode(),
               obj.Costs.GetHashCode(),
               HashString(obj.CancellationPolicy),
               HashString(obj.Requirements),
               obj.ContactId.GetHashCode(),
               obj.IsPermissionRequired.GetHashCode(),
               obj.MaximumParticipants.GetValueOrDefault(),
               obj.Version,
               obj.DeleteAfterYears.GetHashCode(),
               obj.RatingReminderWeeks.GetHashCode(),
               obj.CertificationType.GetHashCode(),
               obj.CertYearlyInterval.GetValueOrDefault(),
               obj.CertYearlyStartYear.GetValueOrDefault(),
               obj.ManagerFirstReminderNotificationVariantId.GetHashCode(),
               obj.ManagerFirstReminderNotificationRecipients.GetHashCode(),
               obj.ManagerSecondReminderNotificationVariantId.GetHashCode(),
               obj.ManagerSecondReminderNotificationRecipients.GetHashCode(),
               HashString(obj.ContentOwner),
               HashString(obj.InfoUrl));
         }

         #endregion
      }

      /// <summary>
      /// Compares everything ViewComparer compares except six members: Title, TitleForLearners,
      /// Tag, Tag2, ModifiedData and SelectedOUsForEduCatalog are neither compared nor hashed. Its
      /// shared instance is reached through ModelCopyComparer.
      /// </summary>
      public class ItemModelCopyComparer : IEqualityComparer<ItemModel> {
         /// <summary>
         /// Names two of the members this comparer leaves out; editing this list does not change
         /// Equals or GetHashCode, which name their members directly.
         /// </summary>
         public static IReadOnlyList<string> PropertiesToIgnore = new List<string> { "Title", "TitleForLearners" };

         /// <summary>
         /// Cached contact comparer so ContactInformation is compared through
         /// ContactComparer.DataComparer, as in the view comparer.
         /// </summary>
         private IEqualityComparer<Contact> _contactDataComparer = ContactComparer.DataComparer;

         #region IEqualityComparer<ItemModel> Members
         /// <summary>
         /// Returns true only when every member outside the six skipped ones matches, using the
         /// same helpers and nested comparers as the view comparer.
         /// </summary>
         public bool Equals(ItemModel x, ItemModel y) {
            // Identical references, including two nulls, are equal.
            if (ReferenceEquals(x, y)) return true;
            if (x == null) return false;
            if (y == null) return false;
            // Exact runtime type must match, as in the other comparers.
            if (x.GetType() != y.GetType()) return false;
            // Starts at Description instead of Title; after that the chain matches the view
            // comparer without ModifiedData and SelectedOUsForEduCatalog. Example: two models that
            // differ only in Title, Tag and ModifiedData are equal here but not under
            // ViewComparer.
            return ValueEquality.AreStringsEqual(x.Description, y.Description) &&
                   x.IsLinkGenerated == y.IsLinkGenerated &&
                   x.IsInfoLinkGenerated == y.IsInfoLinkGenerated &&
                   x.IsVisibleInEducationCard == y.IsVisibleInEducationCard &&
                   x.EducationTime == y.EducationTime &&
                   ValueEquality.AreNullableGuidsEqual(x.CertificateId, y.CertificateId) &&
                   ValueEquality.AreNullableIntsEqual(x.LearningTypeId, y.LearningTypeId) &&
                   ValueEquality.AreStringsEqual(x.LearningContent, y.LearningContent) &&
                   // overrides
                   ValueEquality.AreNullableIntsEqual(x.StatusOverrideSpanMonths,
                      y.StatusOverrideSpanMonths) &&
                   ValueEquality.AreNullableIntsEqual(x.StatusOverrideInitialSpanMonths,
                      y.StatusOverrideInitialSpanMonths) &&
                   ValueEquality.AreNullableIntsEqual(x.StatusOverrideAlertSpanMonths,
                      y.StatusOverrideAlertSpanMonths) &&
                   ValueEquality.AreNullableIntsEqual(x.StatusOverride2ndAlertSpanWeeks,
                      y.StatusOverride2ndAlertSpanWeeks) &&
                   ValueEquality.AreListsEqual(x.RecertificationExcludedTargetGroups,
                      y.RecertificationExcludedTargetGroups, false) &&
                   ValueEquality.AreNullableIntsEqual(x.RequalificationPeriodType, y.RequalificationPeriodType) &&
                   ValueEquality.AreNullableIntsEqual(x.RequalificationSpanMonths, y.RequalificationSpanMonths) &&
                   x.CanRescore == y.CanRescore &&
                   x.HasEducationTimePrecondition == y.HasEducationTimePrecondition &&
                   ValueEquality.AreNullableGuidsEqual(x.FirstReminderVariantTemplateId,
                      y.FirstReminderVariantTemplateId) &&
                   ValueEquality.AreNullableGuidsEqual(x.SecondReminderVariantTemplateId,
                      y.SecondReminderVariantTemplateId) &&
                   ValueEquality.AreNullableGuidsEqual(x.ExpirationReminderVariantTemplateId,
                      y.ExpirationReminderVariantTemplateId) &&
                   ValueEquality.AreNullableGuidsEqual(x.BeginReminderVariantTemplateId,
                      y.BeginReminderVariantTemplateId) &&
                   x.ItemType == y.ItemType &&
                   ValueEquality.AreNullableGuidsEqual(x.ImageFileId, y.ImageFileId) &&
                   AuthorizationComparer.ViewComparer.Equals(x.Authorization, y.Authorization) &&
                   BOAnnotations.ViewComparer.Equals(x, y) &&
                   ValueEquality.AreStringsEqual(x.TrainerInfo, y.TrainerInfo) &&
                   x.IsRateable == y.IsRateable &&
                   x.ShowRatingFromOthers == y.ShowRatingFromOthers &&
                   x.IsAvailableForEduCatalog == y.IsAvailableForEduCatalog &&
                   x.IsRestrictedByTargetGroup == y.IsRestrictedByTargetGroup &&
                   ValueEquality.AreDictionariesEqual(x.SelectedTargetGroups, y.SelectedTargetGroups) &&
                   ValueEquality.AreNullableDecimalsEqual(x.Costs, y.Costs) &&
                   ValueEquality.AreStringsEqual(x.CancellationPolicy, y.CancellationPolicy) &&
                   ValueEquality.AreStringsEqual(x.Requirements, y.Requirements) &&
                   x.IsPermissionRequired == y.IsPermissionRequired &&
                   ValueEquality.AreNullableIntsEqual(x.MaximumParticipants, y.MaximumParticipants) &&
                   _contactDataComparer.Equals(x.ContactInformation, y.ContactInformation) &&
                   ValueEquality.AreListsEqual(x.ExcludedRatingCategories, y.ExcludedRatingCategories, false) &&
                   ValueEquality.AreNullableIntsEqual(x.DeleteAfterYears, y.DeleteAfterYears) &&
                   ValueEquality.AreNullableIntsEqual(x.RatingReminderWeeks, y.RatingReminderWeeks) &&
                   x.CertificationType == y.CertificationType &&
                   x.CertYearlyInterval == y.CertYearlyInterval &&
                   x.CertYearlyStartYear == y.CertYearlyStartYear &&
                   x.ManagerFirstReminderNotificationVariantId ==
                   y.ManagerFirstReminderNotificationVariantId &&
                   x.ManagerFirstReminderNotificationRecipients == y.ManagerFirstReminderNotificationRecipients &&
                   x.ManagerSecondReminderNotificationVariantId ==
                   y.ManagerSecondReminderNotificationVariantId &&
                   x.ManagerSecondReminderNotificationRecipients == y.ManagerSecondReminderNotificationRecipients &&
                   ValueEquality.AreStringsEqual(x.ContentOwner, y.ContentOwner) &&
                   ValueEquality.AreStringsEqual(x.InfoUrl, y.InfoUrl) &&
                   ValueEquality.AreDictionariesEqual(x.ModuleAssignments, y.ModuleAssignments) &&
                   ValueEquality.AreDictionariesEqual(x.OriginalModuleAssignments, y.OriginalModuleAssignments) &&
                   ValueEquality.AreDictionariesEqual(x.QualificationAssignments, y.QualificationAssignments) &&
                   ValueEquality.AreDictionariesEqual(x.TopicAreaAssignments, y.TopicAreaAssignments);
         }

         /// <summary>
         /// Hashes only the members Equals reads, so the skipped titles, tags, ModifiedData and
         /// selected units cannot make two equal models hash apart. obj must not be null.
         /// </summary>
         public int GetHashCode(ItemModel obj) {
            // Nullable members use GetValueOrDefault or Nullable GetHashCode, both 0 when unset;
            // ExcludedRatingCategories is passed to HashEnumerableValues without first being
            // copied to an array, and the manager notification recipients use their own
            // GetHashCode.
            return CombineHashCodes(
               HashString(obj.Description),
               obj.IsLinkGenerated,
               obj.IsInfoLinkGenerated,
               obj.IsVisibleInEducationCard,
               obj.EducationTime,
               obj.CertificateId.HasValue ? obj.CertificateId.GetHashCode() : 0,
               obj.LearningTypeId.GetValueOrDefault(),
               HashString(obj.LearningContent),
               obj.StatusOverrideSpanMonths.GetValueOrDefault(),
               obj.StatusOverrideInitialSpanMonths.GetValueOrDefault(),
               obj.StatusOverrideAlertSpanMonths.GetValueOrDefault(),
               obj.StatusOverride2ndAlertSpanWeeks.GetValueOrDefault(),
               HashEnumerableValues(obj.RecertificationExcludedTargetGroups),
               obj.RequalificationPeriodType.GetValueOrDefault(),
               obj.RequalificationSpanMonths.GetValueOrDefault(),
               obj.CanRescore.GetHashCode(),
               obj.HasEducationTimePrecondition.GetHashCode(),
               obj.FirstReminderVariantTemplateId.GetHashCode(),
               obj.SecondReminderVariantTemplateId.GetHashCode(),
               obj.ExpirationReminderVariantTemplateId.GetHashCode(),
               obj.BeginReminderVariantTemplateId.GetHashCode(),
               obj.ItemType,
               obj.ImageFileId.HasValue ? obj.ImageFileId.GetHashCode() : 0,
               AuthorizationComparer.ViewComparer.GetHashCode(obj.Authorization),
               BOAnnotations.ViewComparer.GetHashCode(obj),
               HashString(obj.TrainerInfo),
               obj.IsRateable,
               obj.ShowRatingFromOthers,
               obj.IsAvailableForEduCatalog.GetHashCode(),
               obj.IsRestrictedByTargetGroup.GetHashCode(),
               HashDictionaryValues(obj.SelectedTargetGroups),
               obj.Costs.GetHashCode(),
               HashString(obj.CancellationPolicy),
               HashString(obj.Requirements),
               obj.IsPermissionRequired.GetHashCode(),
               obj.MaximumParticipants.GetValueOrDefault(),
               _contactDataComparer.GetHashCode(obj.ContactInformation),
               HashEnumerableValues(obj.ExcludedRatingCategories),
               obj.DeleteAfterYears.GetHashCode(),
               obj.RatingReminderWeeks.GetHashCode(),
               obj.CertificationType.GetHashCode(),
               obj.CertYearlyInterval.GetValueOrDefault(),
               obj.CertYearlyStartYear.GetValueOrDefault(),
               obj.ManagerFirstReminderNotificationVariantId.GetHashCode(),
               obj.ManagerFirstReminderNotificationRecipients.GetHashCode(),
               obj.ManagerSecondReminderNotificationVariantId.GetHashCode(),
               obj.ManagerSecondReminderNotificationRecipients.GetHashCode(),
               HashString(obj.ContentOwner),
               HashString(obj.InfoUrl),
               HashDictionaryValues(obj.ModuleAssignments),
               HashDictionaryValues(obj.OriginalModuleAssignments),
               HashDictionaryValues(obj.QualificationAssignments),
               HashDictionaryValues(obj.TopicAreaAssignments));
         }
         #endregion
      }
   }
}
