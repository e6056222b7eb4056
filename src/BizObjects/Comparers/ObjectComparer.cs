/*
 * Supplies four shared comparers over content objects: three for ObjectModel, each looking at a
 * different set of fields, and one for the Object data type. The full view comparer covers both
 * titles, the description, the type and the version. The title and description comparers each pair
 * a single text field with the changed flag, the mandator id, the modified data, the version and
 * the type. The data comparer covers the mandator id, the three texts and the object type. Every
 * comparer rejects mismatched runtime types and builds its hash through
 * HashUtilities.CombineHashCodes.
 */
using System.Collections.Generic;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Core.DTO;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Comparers
{
    public static class ObjectComparer
    {
		public static IEqualityComparer<ObjectModel> ViewComparer
        {
            get
            {
				return ViewModelComparerInstance;
            }
        }

		public static IEqualityComparer<ObjectModel> ObjectModelTitleViewComparer
		{
			get
			{
				return ObjectModelTitleViewComparerInstance;
			}
		}

		public static IEqualityComparer<ObjectModel> ObjectModelDescriptionViewComparer
		{
			get
			{
				return ObjectModelDescriptionViewComparerInstance;
			}
		}

		public static IEqualityComparer<Object> DataComparer
        {
            get
            {
                return DataComparerInstance;
            }
        }



		/// <summary>
		/// All four instances are created once and hold no state, so the properties above always
		/// return the same object.
		/// </summary>
		private static readonly IEqualityComparer<ObjectModel> ViewModelComparerInstance = new ObjectModelViewComparer();
		private static readonly IEqualityComparer<ObjectModel> ObjectModelTitleViewComparerInstance = new ObjectModelTitleViewEqualityComparer();
		private static readonly IEqualityComparer<ObjectModel> ObjectModelDescriptionViewComparerInstance = new ObjectModelDescriptionViewEqualityComparer();
		private static readonly IEqualityComparer<Object> DataComparerInstance = new ObjectDataComparer();



		private sealed class ObjectModelViewComparer : IEqualityComparer<ObjectModel>
		{
			public bool Equals(ObjectModel x, ObjectModel y)
			{
				if (ReferenceEquals(x, y)) return true;
				if (ReferenceEquals(x, null)) return false;
				if (ReferenceEquals(y, null)) return false;
				if (x.GetType() != y.GetType()) return false;

				// Version takes part in equality here but not in the hash below. Two models that
				// differ only in Version land in the same bucket and are then told apart by
				// Equals.
				return ValueEquality.AreStringsEqual(x.Title, y.Title) &&
				       ValueEquality.AreStringsEqual(x.TitleForLearners, y.TitleForLearners) &&
				       ValueEquality.AreStringsEqual(x.Description, y.Description) &&
				       x.Type == y.Type &&
				       ValueEquality.AreNullableIntsEqual(x.Version, y.Version);
			}

			public int GetHashCode(ObjectModel obj)
			{
				return HashUtilities.CombineHashCodes(
					HashUtilities.HashString(obj.Title),
					HashUtilities.HashString(obj.TitleForLearners),
					HashUtilities.HashString(obj.Description),
					obj.Type.GetHashCode());
			}
		}

		private sealed class ObjectModelTitleViewEqualityComparer : IEqualityComparer<ObjectModel>
		{
			public bool Equals(ObjectModel x, ObjectModel y)
			{
				if (ReferenceEquals(x, y)) return true;
				if (ReferenceEquals(x, null)) return false;
				if (ReferenceEquals(y, null)) return false;
				if (x.GetType() != y.GetType()) return false;
				// Title is the only text field compared, so two models with different descriptions
				// are equal when their title, changed flag, mandator, modified data, version and
				// type match.
				return x.HasChanged == y.HasChanged &&
				       x.MandatorId.Equals(y.MandatorId) &&
				       ValueEquality.AreStringsEqual(x.Title, y.Title) &&
				       x.ModifiedData.Equals(y.ModifiedData) && 
				       ValueEquality.AreNullableIntsEqual(x.Version, y.Version)
					   && x.Type == y.Type;
			}

			public int GetHashCode(ObjectModel obj)
			{
				// Title and ModifiedData hash to 0 when null. Type is cast to its integer value.
				// Version uses the nullable GetHashCode, which gives 0 when there is no value.
				return HashUtilities.CombineHashCodes(
					obj.HasChanged.GetHashCode(),
					obj.MandatorId.GetHashCode(),
					obj.Title != null ? obj.Title.GetHashCode() : 0,
					obj.ModifiedData != null ? obj.ModifiedData.GetHashCode() : 0,
					obj.Version.GetHashCode(),
					(int)obj.Type);
			}
		}

		private sealed class ObjectModelDescriptionViewEqualityComparer : IEqualityComparer<ObjectModel>
		{
			public bool Equals(ObjectModel x, ObjectModel y)
			{
				if (ReferenceEquals(x, y)) return true;
				if (ReferenceEquals(x, null)) return false;
				if (ReferenceEquals(y, null)) return false;
				if (x.GetType() != y.GetType()) return false;
				// Mirrors the title comparer, with Description in place of Title.
				return x.HasChanged == y.HasChanged &&
					   x.MandatorId.Equals(y.MandatorId) &&
					   ValueEquality.AreStringsEqual(x.Description, y.Description) &&
					   x.ModifiedData.Equals(y.ModifiedData) &&
					   ValueEquality.AreNullableIntsEqual(x.Version, y.Version)
					   && x.Type == y.Type;
			}

			public int GetHashCode(ObjectModel obj)
			{
				// Description and ModifiedData hash to 0 when null, matching the handling in the
				// title comparer's hash.
				return HashUtilities.CombineHashCodes(
					obj.HasChanged.GetHashCode(),
					obj.MandatorId.GetHashCode(),
					obj.Description != null ? obj.Description.GetHashCode() : 0,
					obj.ModifiedData != null ? obj.ModifiedData.GetHashCode() : 0,
					obj.Version.GetHashCode(),
					(int)obj.Type);
			}
		}


		private sealed class ObjectDataComparer : IEqualityComparer<Object>
        {
            public bool Equals(Object x, Object y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (ReferenceEquals(x, null)) return false;
                if (ReferenceEquals(y, null)) return false;
                if (x.GetType() != y.GetType()) return false;

                // Equality rests on the mandator, the three texts and the object type only;
                // version and change-tracking fields play no part.
                return x.MandatorId == y.MandatorId &&
                       ValueEquality.AreStringsEqual(x.Title, y.Title) &&
                       ValueEquality.AreStringsEqual(x.TitleForLearners, y.TitleForLearners) &&
                       ValueEquality.AreStringsEqual(x.Description, y.Description) &&
					   x.ObjectType == y.ObjectType
					   ;
            }

            public int GetHashCode(Object obj)
            {
                // Hashes the same five values that Equals compares, so the two stay consistent.
                return HashUtilities.CombineHashCodes(
                    HashUtilities.HashString(obj.Title),
                    HashUtilities.HashString(obj.TitleForLearners),
                    HashUtilities.HashString(obj.Description),
					obj.ObjectType.GetHashCode(),
                    obj.MandatorId.GetHashCode()
                    );
            }
        }
    }
}
