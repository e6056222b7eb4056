/*
 * Provides equality comparers for documents in two shapes. ViewComparer compares DocumentModel
 * view objects. It hands the fields shared with other items to ItemComparer.ViewComparer and then
 * checks the link, version, read-confirmation and e-mail settings. DataComparer compares stored
 * Document records field by field, including the id, MandatorId and import details. Each comparer
 * is created once in a static field and shared through its property.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.Core.DTO;
using Veldabex.Web.Model.AdminTool.ContentManagement;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Comparers
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage(
        "StyleCop.CSharp.LayoutRules",
        "SA1502:Element must be on single line",
        Justification = "Readability is more important than compactness in this case."
    )]
    [ComVisibleAttribute(true)]
    public static class DocumentComparer
    {
        /// <summary>
        /// Comparer for DocumentModel. It covers what ItemComparer.ViewComparer covers, plus the
        /// document-specific members.
        /// </summary>
        public static IEqualityComparer<DocumentModel> ViewComparer
        {
            get { return _viewModelComparerInstance; }
        }

        /// <summary>
        /// Comparer for Document records. Unlike the view comparer, it includes Id, MandatorId,
        /// FolderName, Weight and the import date and user.
        /// </summary>
        public static IEqualityComparer<Document> DataComparer
        {
            get { return _dataComparerInstance; }
        }

        private static readonly IEqualityComparer<DocumentModel> _viewModelComparerInstance = new DocumentModelViewComparer();

        private static readonly IEqualityComparer<Document> _dataComparerInstance = new DocumentDataComparer();

        private sealed class DocumentModelViewComparer : IEqualityComparer<DocumentModel>
        {
            public bool Equals(DocumentModel x, DocumentModel y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                if (ReferenceEquals(x, null))
                    return false;
                if (ReferenceEquals(y, null))
                    return false;
                if (x.GetType() != y.GetType())
                    return false;
                // The item-level comparison runs first. If ItemComparer finds a difference, &&
                // skips every document field. Version is compared with AreNullableIntsEqual, while
                // both read-confirmation flags use plain ==.
                return ItemComparer.ViewComparer.Equals(x, y) && ValueEquality.AreStringsEqual(x.Href, y.Href) && ValueEquality.AreNullableIntsEqual(x.Version, y.Version) && x.ReadConfirmation == y.ReadConfirmation && ValueEquality.AreStringsEqual(x.EmailAddresses, y.EmailAddresses) && x.SendReadConfirmationMail == y.SendReadConfirmationMail;
            }

            public int GetHashCode(DocumentModel obj)
            {
                // The hash begins with ItemComparer's hash of the same object and then folds in
                // the five document members that Equals checks. Changes to ItemComparer therefore
                // affect this hash and this Equals together.
                return HashUtilities.CombineHashCodes(ItemComparer.ViewComparer.GetHashCode(obj), HashUtilities.HashString(obj.Href), obj.Version.GetHashCode(), obj.ReadConfirmation.GetHashCode(), HashUtilities.HashString(obj.EmailAddresses), obj.SendReadConfirmationMail.GetHashCode());
            }
        }

        private sealed class DocumentDataComparer : IEqualityComparer<Document>
        {
            public bool Equals(Document x, Document y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                if (ReferenceEquals(x, null))
                    return false;
                if (ReferenceEquals(y, null))
                    return false;
                if (x.GetType() != y.GetType())
                    return false;
                // Compares eleven members. Id and MandatorId are compared first, so records with
                // different keys are rejected before any string comparison.
                return x.Id == y.Id && x.MandatorId == y.MandatorId && ValueEquality.AreStringsEqual(x.FolderName, y.FolderName) && ValueEquality.AreStringsEqual(x.Href, y.Href) && x.Weight == y.Weight && x.Version == y.Version && x.ImportedDate == y.ImportedDate && x.ImportedByUserId == y.ImportedByUserId && x.ReadConfirmation == y.ReadConfirmation && ValueEquality.AreStringsEqual(x.EmailAddresses, y.EmailAddresses) && x.SendReadConfirmationMail == y.SendReadConfirmationMail;
            }

            public int GetHashCode(Document obj)
            {
                // Combines the same eleven members that Equals compares. Adding or removing a
                // member in one method needs the same change in the other, or equal documents
                // could hash differently.
                return HashUtilities.CombineHashCodes(obj.Id.GetHashCode(), obj.MandatorId.GetHashCode(), HashUtilities.HashString(obj.FolderName), HashUtilities.HashString(obj.Href), obj.Weight, obj.Version, obj.ImportedDate.GetHashCode(), obj.ImportedByUserId, obj.ReadConfirmation, HashUtilities.HashString(obj.EmailAddresses), obj.SendReadConfirmationMail);
            }
        }
    }
}
