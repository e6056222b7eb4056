/*
 * Decides whether two ModuleItem records hold the same module placement settings. It compares the
 * module and item ids, the optional, hidden, precondition and manual-start flags, the availability
 * window, the sort order and appointment visibility. A single instance, created with the class, is
 * exposed through DataComparer. Equals and GetHashCode cover the same eleven members.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Comparers;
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
    public static class ModuleItemComparer
    {
        /// <summary>
        /// Shared instance of the eleven-member comparer.
        /// </summary>
        public static IEqualityComparer<ModuleItem> DataComparer
        {
            get { return _dataComparerInstance; }
        }

        private static readonly IEqualityComparer<ModuleItem> _dataComparerInstance = new ModuleItemDataComparer();

        private sealed class ModuleItemDataComparer : IEqualityComparer<ModuleItem>
        {
            public bool Equals(ModuleItem x, ModuleItem y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                if (ReferenceEquals(x, null))
                    return false;
                if (ReferenceEquals(y, null))
                    return false;
                if (x.GetType() != y.GetType())
                    return false;
                // Most flags are nullable ints compared with AreNullableIntsEqual. AvailableFrom
                // and AvailableTo are nullable dates, and ModuleId and ItemId are nullable Guids.
                // The chain stops at the first member that differs.
                return ValueEquality.AreNullableGuidsEqual(x.ModuleId, y.ModuleId) && ValueEquality.AreNullableIntsEqual(x.IsOptional, y.IsOptional) && ValueEquality.AreNullableIntsEqual(x.Hidden, y.Hidden) && ValueEquality.AreNullableDateTimesEqual(x.AvailableFrom, y.AvailableFrom) && ValueEquality.AreNullableDateTimesEqual(x.AvailableTo, y.AvailableTo) && ValueEquality.AreNullableIntsEqual(x.SortOrder, y.SortOrder) && ValueEquality.AreNullableIntsEqual(x.IsPrecondition, y.IsPrecondition) && ValueEquality.AreNullableIntsEqual(x.DependsOnPreconditions, y.DependsOnPreconditions) && ValueEquality.AreNullableGuidsEqual(x.ItemId, y.ItemId) && ValueEquality.AreNullableIntsEqual(x.ManualStart, y.ManualStart) && ValueEquality.AreNullableIntsEqual(x.ShowInAppointments, y.ShowInAppointments);
            }

            public int GetHashCode(ModuleItem obj)
            {
                // IsOptional, IsPrecondition and DependsOnPreconditions are coalesced to 0 before
                // hashing. An item with IsOptional null and one with IsOptional 0 therefore add
                // the same value to the hash. The other nullable members are passed on as they
                // are.
                return HashUtilities.CombineHashCodes(obj.IsOptional ?? 0, obj.ModuleId.GetHashCode(), obj.Hidden, obj.AvailableFrom.GetHashCode(), obj.AvailableTo.GetHashCode(), obj.SortOrder, obj.IsPrecondition ?? 0, obj.DependsOnPreconditions ?? 0, obj.ItemId.GetHashCode(), obj.ManualStart, obj.ShowInAppointments);
            }
        }
    }
}
