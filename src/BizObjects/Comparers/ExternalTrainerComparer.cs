/*
 * Compares ExternalTrainerModel view objects by their address, company, name, contact,
 * qualification and fee data. A single comparer instance is created with the class and exposed
 * through ViewComparer. Equals checks twelve members, and GetHashCode hashes the same twelve,
 * though in a different order and with the qualification flag in a different form.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Comparers;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Comparers
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage(
        "StyleCop.CSharp.LayoutRules",
        "SA1502:Element must be on single line",
        Justification = "Readability is more important than compactness in this case."
    )]
    [ComVisibleAttribute(true)]
    public static class ExternalTrainerComparer
    {
        /// <summary>
        /// Shared instance; the nested comparer class is private and can only be reached through
        /// this property.
        /// </summary>
        public static IEqualityComparer<ExternalTrainerModel> ViewComparer
        {
            get { return _viewModelComparerInstance; }
        }

        private static readonly IEqualityComparer<ExternalTrainerModel> _viewModelComparerInstance = new ExternalTrainerViewComparer();

        private sealed class ExternalTrainerViewComparer : IEqualityComparer<ExternalTrainerModel>
        {
            public bool Equals(ExternalTrainerModel x, ExternalTrainerModel y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                if (ReferenceEquals(x, null))
                    return false;
                if (ReferenceEquals(y, null))
                    return false;
                if (x.GetType() != y.GetType())
                    return false;
                // IsQualifiedTrainer is turned into 1 or 0 before AreObjectsEqual runs. For
                // example, true and true become 1 and 1, which are equal, while true and false
                // become 1 and 0. ContactPersonId is a nullable int compared with
                // AreNullableIntsEqual.
                return ValueEquality.AreStringsEqual(x.City, y.City) && ValueEquality.AreStringsEqual(x.Company, y.Company) && ValueEquality.AreNullableIntsEqual(x.ContactPersonId, y.ContactPersonId) && ValueEquality.AreStringsEqual(x.Description, y.Description) && ValueEquality.AreStringsEqual(x.Email, y.Email) && ValueEquality.AreStringsEqual(x.FirstName, y.FirstName) && ValueEquality.AreStringsEqual(x.LastName, y.LastName) && ValueEquality.AreObjectsEqual(x.IsQualifiedTrainer ? 1 : 0, y.IsQualifiedTrainer ? 1 : 0) && ValueEquality.AreStringsEqual(x.Phone, y.Phone) && ValueEquality.AreStringsEqual(x.Street, y.Street) && ValueEquality.AreStringsEqual(x.Zip, y.Zip) && ValueEquality.AreStringsEqual(x.Fee, y.Fee);
            }

            public int GetHashCode(ExternalTrainerModel obj)
            {
                // Here the qualification flag is hashed through its text form, "True" or "False",
                // rather than the 1/0 used in Equals. The same bool always gives the same text, so
                // equal models still hash alike. A ContactPersonId without a value contributes 0.
                return HashUtilities.CombineHashCodes(HashUtilities.HashString(obj.City), HashUtilities.HashString(obj.Company), HashUtilities.HashString(obj.Description), HashUtilities.HashString(obj.Email), HashUtilities.HashString(obj.FirstName), HashUtilities.HashString(obj.LastName), HashUtilities.HashString(obj.IsQualifiedTrainer.ToString()), HashUtilities.HashString(obj.Phone), HashUtilities.HashString(obj.Street), HashUtilities.HashString(obj.Zip), HashUtilities.HashString(obj.Fee), obj.ContactPersonId.HasValue ? obj.ContactPersonId.GetHashCode() : 0);
            }
        }
    }
}
