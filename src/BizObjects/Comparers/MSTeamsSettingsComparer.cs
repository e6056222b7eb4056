/*
 * Decides whether two MSTeamsSettings objects carry the same identity settings. Only three values
 * are compared: those returned by TechnicalUserId(), TenantId() and ClientId(). Every other part
 * of the settings is ignored, which keeps the comparison light. A single instance is created with
 * the class and exposed through LightweightComparer.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.BizObjects.Configuration;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Comparers
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage(
        "StyleCop.CSharp.LayoutRules",
        "SA1502:Element must be on single line",
        Justification = "Readability is more important than compactness in this case."
    )]
    [ComVisibleAttribute(true)]
    public static class MSTeamsSettingsComparer
    {
        /// <summary>
        /// Shared instance of the three-value comparer.
        /// </summary>
        public static IEqualityComparer<MSTeamsSettings> LightweightComparer
        {
            get { return _lightweightMSTeamsSettingsComparerInstance; }
        }

        private static readonly IEqualityComparer<MSTeamsSettings> _lightweightMSTeamsSettingsComparerInstance = new LightweightMSTeamsSettingsComparer();

        private sealed class LightweightMSTeamsSettingsComparer : IEqualityComparer<MSTeamsSettings>
        {
            public bool Equals(MSTeamsSettings x, MSTeamsSettings y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                if (ReferenceEquals(x, null))
                    return false;
                if (ReferenceEquals(y, null))
                    return false;
                if (x.GetType() != y.GetType())
                    return false;
                // The three values come from method calls on each object, not from fields. They
                // are re-read on every comparison, and && skips the later calls once one pair
                // differs.
                return ValueEquality.AreStringsEqual(x.TechnicalUserId(), y.TechnicalUserId()) && ValueEquality.AreStringsEqual(x.TenantId(), y.TenantId()) && ValueEquality.AreStringsEqual(x.ClientId(), y.ClientId());
            }

            public int GetHashCode(MSTeamsSettings obj)
            {
                // Hashes the results of the same three method calls that Equals compares, so
                // settings that differ only in other values share a hash.
                return HashUtilities.CombineHashCodes(HashUtilities.HashString(obj.TechnicalUserId()), HashUtilities.HashString(obj.TenantId()), HashUtilities.HashString(obj.ClientId()));
            }
        }
    }
}
