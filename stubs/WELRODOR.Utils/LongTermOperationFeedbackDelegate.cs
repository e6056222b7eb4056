// Stand-in for the maker's WELRODOR.Utils library, written from its callers in Veldabex.
namespace WELRODOR.Utils
{
    /// <summary>
    /// Progress callback of a long-running operation: <paramref name="sender"/> is the operation,
    /// <paramref name="completed"/> tells whether it has ended, <paramref name="percent"/> is 0..100,
    /// <paramref name="text"/> the message to show, <paramref name="result"/> the outcome when completed
    /// (the result object, or the Exception on error), otherwise null.
    /// </summary>
    public delegate void LongTermOperationFeedbackDelegate(LongTermOperationBase sender, bool completed, int percent, string text, object result);
}
