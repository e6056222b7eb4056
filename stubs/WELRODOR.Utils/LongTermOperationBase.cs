// Stand-in for the maker's WELRODOR.Utils library, written from its callers in Veldabex.
using System.Runtime.InteropServices;

namespace WELRODOR.Utils
{
    /// <summary>
    /// Progress callback of a long-running operation: <paramref name="sender"/> is the operation,
    /// <paramref name="completed"/> tells whether it has ended, <paramref name="percent"/> is 0..100,
    /// <paramref name="text"/> the message to show, <paramref name="result"/> the outcome when completed
    /// (the result object, or the Exception on error), otherwise null.
    /// </summary>
    public delegate void LongTermOperationFeedbackDelegate(LongTermOperationBase sender, bool completed, int percent, string text, object result);

    /// <summary>An operation that runs for a long time and reports its progress through a feedback delegate.</summary>
    [ComVisible(true)]
    public abstract class LongTermOperationBase
    {
        /// <summary>Runs the operation; progress and completion are reported through <paramref name="feedback"/> (may be null).</summary>
        public abstract void Run(LongTermOperationFeedbackDelegate feedback);
    }
}
