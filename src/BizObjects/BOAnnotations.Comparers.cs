/*
 * Provides static value-equality comparers for annotation models: one compares a single annotation
 * by title, description, type, file id and file name, and the other compares whole models by their
 * annotation lists. The list comparer hands each element comparison and element hash to the
 * single-annotation comparer, so a change to one affects both.
 */
using System.Collections.Generic;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using WELRODOR.Utils;

namespace Veldabex.BizObjects
{
    public partial class BOAnnotations
    {
        /// <summary>
        /// Gets a comparer that defines value equality of the annotations of two models.
        /// </summary>
        public static IEqualityComparer<AnnotationsModelBase> ViewComparer
        {
            get { return ViewComparerInstance; }
        }

        /// <summary>
        /// Gets a comparer that defines value equality of <see cref="AnnotationModel"/> objects.
        /// </summary>
        public static IEqualityComparer<AnnotationModel> AnnotationViewComparer
        {
            get { return AnnotationViewComparerInstance; }
        }

        /// <summary>
        /// Both comparers are stateless and shared; the list comparer reads this field only when
        /// Equals or GetHashCode runs, so the declaration order of the two fields does not matter.
        /// </summary>
        private static readonly IEqualityComparer<AnnotationModel> AnnotationViewComparerInstance = new AnnotationModelViewComparer();

        private static readonly IEqualityComparer<AnnotationsModelBase> ViewComparerInstance = new AnnotationsViewComparer();

        private sealed class AnnotationModelViewComparer : IEqualityComparer<AnnotationModel>
        {
            public bool Equals(AnnotationModel x, AnnotationModel y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                // Requiring the same runtime type means a derived annotation never equals a base
                // one, even with identical field values.
                if (x == null || y == null || x.GetType() != y.GetType())
                    return false;

                return ValueEquality.AreStringsEqual(x.Title, y.Title)
                       && ValueEquality.AreStringsEqual(x.Description, y.Description)
                       && x.AnnotationType == y.AnnotationType
                       && ValueEquality.AreNullableGuidsEqual(x.FileId, y.FileId)
                       && ValueEquality.AreStringsEqual(x.FileName, y.FileName);
            }

            /// <summary>
            /// Hashes exactly the five fields Equals compares; a field added to one must be added
            /// to the other, or equal annotations could get different hash codes.
            /// </summary>
            public int GetHashCode(AnnotationModel obj)
            {
                if (obj == null)
                    return 0;

                return HashUtilities.CombineHashCodes(
                    HashUtilities.HashString(obj.Title),
                    HashUtilities.HashString(obj.Description),
                    obj.AnnotationType.GetHashCode(),
                    obj.FileId.HasValue ? obj.FileId.GetHashCode() : 0,
                    HashUtilities.HashString(obj.FileName));
            }
        }

        /// <summary>
        /// Compares the annotations of two models (in any order).
        /// </summary>
        private sealed class AnnotationsViewComparer : IEqualityComparer<AnnotationsModelBase>
        {
            public bool Equals(AnnotationsModelBase x, AnnotationsModelBase y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                if (x == null || y == null)
                    return false;

                // Only the annotation collections are compared; no other property of the two
                // models takes part.
                return ValueEquality.AreListsEqual(x.Annotations, y.Annotations, AnnotationViewComparerInstance, true);
            }

            public int GetHashCode(AnnotationsModelBase obj)
            {
                if (obj == null)
                    return 0;

                return HashUtilities.HashEnumerableValues(obj.Annotations, AnnotationViewComparerInstance.GetHashCode);
            }
        }
    }
}
