/*
 * Carries the outcome of an operation as Success with an optional Error and Warning. Result<T>
 * adds a Value. The constructors are protected internal, so code outside this assembly builds
 * results only through the static Ok and Fail factories. A warning can ride on a success: the
 * waiting list advancement skips a user when a successful seat check has a non-empty Warning.
 */
namespace Veldabex.Core
{
    public class Result
    {
        public bool Success { get; private set; }

        public string Error { get; private set; }

        public string Warning { get; private set; }

        public bool Failure
        {
            get { return !Success; }
        }

        protected internal Result(bool success, string message)
        {
            Success = success;
            Error = message;
        }

        protected internal Result(bool success, string message, string warning) : this(success, message)
        {
            Warning = warning;
        }

        public static Result Ok()
        {
            return new Result(true, null);
        }

        public static Result<T> Ok<T>(T value)
        {
            return new Result<T>(value, true, null);
        }

        public static Result<T> Ok<T>(T value, string warning)
        {
            return new Result<T>(value, true, null, warning);
        }

        public static Result Fail(string message)
        {
            return new Result(false, message);
        }

        /// <summary>
        /// Example: Fail("Training data of training '{0}' could not be read.", id) fills in the id.
        /// With no arguments the message is kept as it is, so braces in it cause no format error.
        /// </summary>
        public static Result Fail(string message, params object[] args)
        {
            return new Result(false, Format(message, args));
        }

        public static Result<T> Fail<T>(string message)
        {
            // Value becomes default(T): null for reference types, 0 for numbers.
            return new Result<T>(default(T), false, message);
        }

        public static Result<T> Fail<T>(string message, params object[] args)
        {
            return new Result<T>(default(T), false, Format(message, args));
        }

        /// <summary>
        /// Unlike the other Fail overloads, this keeps the caller's value on a failure, and the
        /// message may be null.
        /// </summary>
        public static Result<T> Fail<T>(T value, string message = null)
        {
            return new Result<T>(value, false, message);
        }

        private static string Format(string message, object[] args)
        {
            return message == null || args == null || args.Length == 0 ? message : string.Format(message, args);
        }
    }

    public class Result<T> : Result
    {
        public T Value { get; private set; }

        protected internal Result(T value, bool success, string message) : base(success, message)
        {
            Value = value;
        }

        protected internal Result(T value, bool success, string message, string warning) : base(success, message, warning)
        {
            Value = value;
        }
    }
}
