/*
 * Provides a shared comparer for catalog text models that compares their per-language text
 * dictionaries entry by entry. A private nested comparer decides when two language entries match.
 * The outer comparer passes that nested comparer to ValueEquality and HashUtilities for both
 * equality and hashing.
 */
using System.Collections.Generic;
using Veldabex.BizObjects.Model.AdminTool;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Comparers {
    public class EduCatalogTextComparer {
        private static readonly IEqualityComparer<EduCatalogTextModel> ViewModelComparerInstance = new EduCatalogTextModelViewComparer();

        /// <summary>
        /// Two language entries match when both their standard-text flag and their text agree. It
        /// is used only as the value comparer for the dictionary below.
        /// </summary>
        private sealed class LanguageTextComparer : IEqualityComparer<LanguageText> {
            public bool Equals(LanguageText x, LanguageText y) {
                if (ReferenceEquals(x, y)) {
                    return true;
                }
                if (x == null) {
                    return false;
                }
                if (y == null) {
                    return false;
                }
                if (x.GetType() != y.GetType()) {
                    return false;
                }

                // Text is compared with string ==, which is ordinal and case-sensitive, so "Intro"
                // and "intro" count as different.
                return x.UsesStandardText == y.UsesStandardText
                       && x.Text == y.Text;
            }

            public int GetHashCode(LanguageText obj) {
                return HashUtilities.CombineHashCodes(
                    obj.UsesStandardText.GetHashCode(),
                    HashUtilities.HashString(obj.Text));
            }
        }

        private sealed class EduCatalogTextModelViewComparer : IEqualityComparer<EduCatalogTextModel> {
            public bool Equals(EduCatalogTextModel x, EduCatalogTextModel y) {
                if (ReferenceEquals(x, y)) {
                    return true;
                }
                if (x == null) {
                    return false;
                }
                if (y == null) {
                    return false;
                }
                if (x.GetType() != y.GetType()) {
                    return false;
                }

                // Keys are matched with the default int comparer and values with
                // LanguageTextComparer, so entries are compared by content rather than by
                // reference.
                return ValueEquality.AreDictionariesEqual(x.LanguageTexts, y.LanguageTexts,
                    EqualityComparer<int>.Default, new LanguageTextComparer());
            }

            public int GetHashCode(EduCatalogTextModel obj) {
                // Keys and values are hashed with the same two comparers Equals uses, which keeps
                // the hash in line with equality. A new LanguageTextComparer is created on each
                // call.
                return HashUtilities.HashDictionaryValues(obj.LanguageTexts, EqualityComparer<int>.Default.GetHashCode,
                    new LanguageTextComparer().GetHashCode);
            }
        }

        public static IEqualityComparer<EduCatalogTextModel> ViewComparer {
            get { return ViewModelComparerInstance; }
        }
    }
}
