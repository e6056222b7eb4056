/*
 * Provides two shared equality comparers for target groups, one for the admin-tool view model and
 * one for the stored data object. Each is a private sealed class created once in a static field
 * and returned through a read-only static property, so every caller shares one stateless instance.
 * Both apply the same checks before comparing fields: same reference is equal, a single null is
 * unequal, and differing runtime types are unequal. Each GetHashCode combines exactly the fields
 * its Equals checks.
 */
namespace Veldabex.BizObjects.Comparers
{
	using Model.AdminTool.UserManagement;
	using Core.DTO;

	using System;
	using System.Collections.Generic;

	using WELRODOR.Utils;

	using System.Runtime.InteropServices;

	[ComVisible(true)]
	public static class TargetGroupComparer
	{
		private static readonly IEqualityComparer<TargetGroupModel> ViewModelComparerInstance = new TargetGroupViewComparer();
		private static readonly IEqualityComparer<TargetGroup> DataComparerInstance = new TargetGroupDataComparer(); 

		public static IEqualityComparer<TargetGroupModel> ViewComparer
		{
			get { return ViewModelComparerInstance; }
		}

		public static IEqualityComparer<TargetGroup> DataComparer
		{
			get { return DataComparerInstance; }
		}

		private sealed class TargetGroupViewComparer : IEqualityComparer<TargetGroupModel>
		{
			public bool Equals(TargetGroupModel x, TargetGroupModel y)
			{
				// Same reference, including both being null, counts as equal. After this, a single
				// null argument makes the pair unequal.
				if (ReferenceEquals(x, y)) return true;
				if (ReferenceEquals(x, null)) return false;
				if (ReferenceEquals(y, null)) return false;
				// The exact type check means a subclass instance never equals a base instance,
				// even when every compared field matches.
				if (x.GetType() != y.GetType()) return false;
				// AuthorizedUsersIds is compared with the order flag off, so the same ids in
				// another order make two models unequal. The nested authorization is judged by
				// AuthorizationComparer.ViewComparer.
				return ValueEquality.AreNullableIntsEqual(x.Id, y.Id) && ValueEquality.AreNullableGuidsEqual(x.VersioningId, y.VersioningId)
					   && ValueEquality.AreNullableIntsEqual(x.Version, y.Version) && ValueEquality.AreNullableIntsEqual(x.MainVersion, y.MainVersion)
					   && ValueEquality.AreStringsEqual(x.Title, y.Title) && ValueEquality.AreStringsEqual(x.TitleForLearners, y.TitleForLearners)
					   && ValueEquality.AreStringsEqual(x.Description, y.Description)
					   && x.ShouldSendMailForReQualificationAndReCertificationToUsersInTG == y.ShouldSendMailForReQualificationAndReCertificationToUsersInTG && x.VisibleOnStartPage == y.VisibleOnStartPage
					   && ValueEquality.AreListsEqual(x.AuthorizedUsersIds, y.AuthorizedUsersIds, false) && AuthorizationComparer.ViewComparer.Equals(x.Authorization, y.Authorization);
			}

			public int GetHashCode(TargetGroupModel obj)
			{
				// Hashes the same eleven values that Equals checks, with the authorization going
				// through the same delegated comparer.
				return HashUtilities.CombineHashCodes(
					obj.Id.GetHashCode(), obj.VersioningId.GetHashCode(),
					obj.Version.GetHashCode(), obj.MainVersion.GetHashCode(), HashUtilities.HashString(obj.Title),
					HashUtilities.HashString(obj.TitleForLearners), HashUtilities.HashString(obj.Description),
					obj.ShouldSendMailForReQualificationAndReCertificationToUsersInTG.GetHashCode(),
					obj.VisibleOnStartPage.GetHashCode(),
					HashUtilities.HashEnumerableValues(obj.AuthorizedUsersIds), AuthorizationComparer.ViewComparer.GetHashCode(obj.Authorization)
				);
			}
		}

		/// <summary>
		/// Compares the stored record field by field, including the audit fields Created,
		/// CreatedBy, Modified and ModifiedBy. Two records that differ only in when or by whom they
		/// were saved are therefore unequal.
		/// </summary>
		private sealed class TargetGroupDataComparer : IEqualityComparer<TargetGroup>

		{
			public bool Equals(TargetGroup x, TargetGroup y)
			{
				if (ReferenceEquals(x, y)) return true;
				if (ReferenceEquals(x, null)) return false;
				if (ReferenceEquals(y, null)) return false;
				if (x.GetType() != y.GetType()) return false;
				return x.Id == y.Id && x.MandatorId == y.MandatorId 
				       && x.VersioningId == y.VersioningId && x.Version == y.Version && x.MainVersion == y.MainVersion
				       && x.UserId == y.UserId && x.NoTestExpirationAlert == y.NoTestExpirationAlert 
				       && x.VisibleOnStartPage == y.VisibleOnStartPage && ValueEquality.AreStringsEqual(x.Title, y.Title) 
				       && ValueEquality.AreStringsEqual(x.TitleForLearnersAdmin, y.TitleForLearnersAdmin) && ValueEquality.AreStringsEqual(x.Description, y.Description)
				       && x.OwnerId == y.OwnerId && x.RightGlobal == y.RightGlobal 
				       && x.Created == y.Created && ValueEquality.AreStringsEqual(x.CreatedBy, y.CreatedBy)
				       && x.Modified == y.Modified
				       && ValueEquality.AreStringsEqual(x.ModifiedBy, y.ModifiedBy);
			}

			public int GetHashCode(TargetGroup obj)
			{
				// Hashes the same seventeen fields Equals checks. They are in a different order,
				// which is harmless because only agreement with Equals matters.
				return HashUtilities.CombineHashCodes(
					obj.Id.GetHashCode(), obj.VersioningId.GetHashCode(),
					obj.Version.GetHashCode(), obj.MainVersion.GetHashCode(), obj.MandatorId.GetHashCode(),
					obj.UserId.GetHashCode(), obj.NoTestExpirationAlert.GetHashCode(),
					obj.VisibleOnStartPage.GetHashCode(),
					HashUtilities.HashString(obj.Title),
					HashUtilities.HashString(obj.TitleForLearnersAdmin), HashUtilities.HashString(obj.Description),
					obj.OwnerId.GetHashCode(),
					obj.RightGlobal.GetHashCode(),
					obj.Created.GetHashCode(), HashUtilities.HashString(obj.CreatedBy),
					obj.Modified.GetHashCode(), HashUtilities.HashString(obj.ModifiedBy)
				);
			}
		}
	}
}
