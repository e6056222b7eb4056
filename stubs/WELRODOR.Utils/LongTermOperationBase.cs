// Stand-in for the maker's WELRODOR.Utils library, written from its callers in Veldabex.
using System.Runtime.InteropServices;

namespace WELRODOR.Utils
{
    /// <summary>An operation that runs for a long time and reports its progress through a feedback delegate.</summary>
    [ComVisible(true)]
    public abstract class LongTermOperationBase
    {
        /// <summary>Runs the operation; progress and completion are reported through <paramref name="feedback"/> (may be null).</summary>
        public abstract void Run(LongTermOperationFeedbackDelegate feedback);
    }
}
