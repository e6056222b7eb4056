/*
 * Result that also carries a value of type T, set only by its constructor.
 */
namespace Veldabex.Core
{
    public class ResultOnFail<T> : Result
    {
        public T FailValue { get; private set; }

        protected internal ResultOnFail(T value, bool success, string message) : base(success, message)
        {
            FailValue = value;
        }
    }
}
