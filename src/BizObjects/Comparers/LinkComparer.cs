/*
 * Provides equality comparers for links in two shapes. ViewComparer compares LinkModel view
 * objects. It passes the shared item fields to ItemComparer.ViewComparer and then checks the URL
 * and category. DataComparer compares stored Link records by id, MandatorId, URL, category and
 * version. Each comparer is created once in a static field and shared through its property.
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
    public static class LinkComparer
    {
        /// <summary>
        /// Comparer for LinkModel; it depends on ItemComparer.ViewComparer for the fields LinkModel
        /// shares with other items.
        /// </summary>
        public static IEqualityComparer<LinkModel> ViewComparer
        {
            get { return _viewModelComparerInstance; }
        }

        /// <summary>
        /// Comparer for Link records, which includes Id, MandatorId and Version, none of which the
        /// view comparer compares.
        /// </summary>
        public static IEqualityComparer<Link> DataComparer
        {
            get { return _dataComparerInstance; }
        }

        private static readonly IEqualityComparer<LinkModel> _viewModelComparerInstance = new LinkModelViewComparer();

        private static readonly IEqualityComparer<Link> _dataComparerInstance = new LinkDataComparer();

        private sealed class LinkModelViewComparer : IEqualityComparer<LinkModel>
        {
            public bool Equals(LinkModel x, LinkModel y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                if (ReferenceEquals(x, null))
                    return false;
                if (ReferenceEquals(y, null))
                    return false;
                if (x.GetType() != y.GetType())
                    return false;
                // ItemComparer runs first, and only if the shared item fields match are Url and
                // the nullable CategoryId compared.
                return ItemComparer.ViewComparer.Equals(x, y) && ValueEquality.AreStringsEqual(x.Url, y.Url) && ValueEquality.AreNullableGuidsEqual(x.CategoryId, y.CategoryId);
            }

            public int GetHashCode(LinkModel obj)
            {
                // A link with no category contributes 0 instead of a category hash. For example,
                // two models with equal item fields and URL and no category get the same hash.
                return HashUtilities.CombineHashCodes(ItemComparer.ViewComparer.GetHashCode(obj), HashUtilities.HashString(obj.Url), obj.CategoryId.HasValue ? obj.CategoryId.GetHashCode() : 0);
            }
        }

        private sealed class LinkDataComparer : IEqualityComparer<Link>
        {
            public bool Equals(Link x, Link y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                if (ReferenceEquals(x, null))
                    return false;
                if (ReferenceEquals(y, null))
                    return false;
                if (x.GetType() != y.GetType())
                    return false;
                // Id and MandatorId are compared with ==. CategoryId may be absent and goes
                // through AreNullableGuidsEqual.
                return x.Id == y.Id && x.MandatorId == y.MandatorId && ValueEquality.AreStringsEqual(x.Url, y.Url) && ValueEquality.AreNullableGuidsEqual(x.CategoryId, y.CategoryId) && x.Version == y.Version;
            }

            public int GetHashCode(Link obj)
            {
                // Hashes the same five members that Equals compares. An absent CategoryId maps to
                // 0 in the same way as in the view comparer.
                return HashUtilities.CombineHashCodes(obj.Id.GetHashCode(), obj.MandatorId.GetHashCode(), HashUtilities.HashString(obj.Url), obj.CategoryId.HasValue ? obj.CategoryId.GetHashCode() : 0, obj.Version);
            }
        }
    }
}
