/*
 * Exposes one shared equality comparer that decides whether two Video objects carry the same data.
 * It compares id, mandator, version, platform type, embedding code, threshold, duration, learning
 * objective and custom properties JSON.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Veldabex.Core.DTO;
using WELRODOR.Utils;

namespace Veldabex.BizObjects.Comparers
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage(
        "StyleCop.CSharp.LayoutRules",
        "SA1502:Element must be on single line",
        Justification = "Readability is more important than compactness in this case."
    )]
    [ComVisibleAttribute(true)]
    public static class VideoComparer
    {
        public static IEqualityComparer<Video> DataComparer
        {
            get { return _dataComparerInstance; }
        }

        private static readonly IEqualityComparer<Video> _dataComparerInstance = new VideoDataComparer();

        private sealed class VideoDataComparer : IEqualityComparer<Video>
        {
            public bool Equals(Video x, Video y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                if (ReferenceEquals(x, null))
                    return false;
                if (ReferenceEquals(y, null))
                    return false;
                // A Video never equals an instance of a different runtime type, even with equal
                // fields.
                if (x.GetType() != y.GetType())
                    return false;
                // Strings go through ValueEquality.AreStringsEqual and the other fields through
                // ==. Two videos with the same id but a different version or text are therefore
                // unequal.
                return x.Id == y.Id && x.MandatorId == y.MandatorId && x.Version == y.Version && x.PlatformTypeInfo == y.PlatformTypeInfo && ValueEquality.AreStringsEqual(x.EmbeddingCode, y.EmbeddingCode) && x.ThresholdPercent == y.ThresholdPercent && x.DurationSeconds == y.DurationSeconds && ValueEquality.AreStringsEqual(x.LearningObjective, y.LearningObjective) && ValueEquality.AreStringsEqual(x.CustomPropertiesJson, y.CustomPropertiesJson);
            }

            public int GetHashCode(Video obj)
            {
                // Feeds the same nine fields Equals compares into HashUtilities.CombineHashCodes,
                // with the strings hashed through HashUtilities.HashString.
                return HashUtilities.CombineHashCodes(obj.Id.GetHashCode(), obj.MandatorId.GetHashCode(), obj.Version, obj.PlatformTypeInfo, HashUtilities.HashString(obj.EmbeddingCode), obj.ThresholdPercent.GetHashCode(), obj.DurationSeconds, HashUtilities.HashString(obj.LearningObjective), HashUtilities.HashString(obj.CustomPropertiesJson));
            }
        }
    }
}
