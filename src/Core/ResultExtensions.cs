/*
 * Chains Result values. Each OnSuccess overload runs its delegate only when the incoming result
 * did not fail, and otherwise passes the failure on, so a chain stops at the first failure.
 * OnFailure runs its delegate only on failure and returns the same result, while OnBoth runs its
 * delegate in every case.
 */
using System;

namespace Veldabex.Core
{
    public static class ResultExtensions
    {
        // non-generic Result
        // non-generic function
        public static Result OnSuccess(this Result result, Func<Result> func)
        {
            if (result.Failure)
            {
                return result;
            }

            // The delegate's own result, success or failure, becomes the chain's result.
            return func();
        }

        // non-generic action
        public static Result OnSuccess(this Result result, Action action)
        {
            if (result.Failure)
            {
                return result;
            }

            action();
            // If the action throws, the exception escapes; otherwise a fresh success replaces the
            // incoming result.
            return Result.Ok();
        }

        // generic action
        public static Result OnSuccess<T>(this Result<T> result, Action<T> action)
        {
            if (result.Failure)
            {
                // The typed failure is handed back as a plain Result.
                return result;
            }

            action(result.Value);
            return Result.Ok();
        }

        // generic function
        public static Result<T> OnSuccess<T>(this Result result, Func<T> func)
        {
            if (result.Failure)
            {
                // Only Error is carried over into a new typed failure, because the incoming
                // untyped Result cannot be returned as Result<T>.
                return Result.Fail<T>(result.Error);
            }

            return Result.Ok<T>(func());
        }

        // generic function
        public static Result<T> OnSuccess<T>(this Result result, Func<Result<T>> func)
        {
            if (result.Failure)
            {
                return Result.Fail<T>(result.Error);
            }


            return func();
        }

        // generic Result
        // generic function
        public static Result OnSuccess<T>(this Result<T> result, Func<T, Result> func)
        {
            if (result.Failure)
            {
                return result;
            }

            
            return func(result.Value);
        }
        
        // Failure
        public static Result OnFailure(this Result result, Action action)
        {
            if (result.Failure)
            {
                action();
            }

            return result;
        }
        
        public static Result OnFailure(this Result result, Action<Result> action)
        {
            if (result.Failure)
            {
                action(result);
            }

            return result;
        }
        
        // Both
        public static Result OnBoth(this Result result, Action<Result> action)
        {
            action(result);
            return result;
        }

        /// <summary>
        /// Returns whatever func produces, so this call ends a chain rather than continuing it.
        /// </summary>
        public static T OnBoth<T>(this Result result, Func<Result, T> func)
        {
            return func(result);
        }
    }
}
