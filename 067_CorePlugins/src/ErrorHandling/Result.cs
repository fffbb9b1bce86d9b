/*
 * Holds either a success value or an Error, flagged by IsSuccess; callers branch with Match or Do,
 * chain with OnSuccess or unwrap with Expect, and the implicit conversions let a method return a
 * bare value or an Error as its result.
 */
namespace CorePlugins.ErrorHandling
{
    public class Result<T>
    {
        private readonly T success;
        private readonly Error failure;

        public bool IsSuccess { get; }

        public Result(T success)
        {
            this.success = success;
            this.IsSuccess = true;
        }

        public Result(Error failure)
        {
            this.failure = failure;
            this.IsSuccess = false;
        }

        public TN Match<TN>(Func<T, TN> onSuccess, Func<Error, TN> onFailure) => this.IsSuccess ? onSuccess(this.success) : onFailure(this.failure);

        public void Do(Action<T> onSuccess, Action<Error> onFailure)
        {
            if (this.IsSuccess) { onSuccess(this.success); }
            else onFailure(this.failure);
        }

        public T Expect() => Expect($"Expected {typeof(T)}, found {this.failure}");

        public T Expect(string message)
        {
            // Throws a plain Exception; the parameterless overload puts the stored error's text in
            // the message.
            if (!this.IsSuccess) { throw new Exception(message); }
            return this.success;
        }

        public Error ExpectError() => ExpectError($"Expected {typeof(Error)}, found {this.success}");

        public Error ExpectError(string message)
        {
            if (this.IsSuccess) { throw new Exception(message); }
            return this.failure;
        }

        /// <summary>
        /// A failure skips the callback and is carried forward as a Result&lt;TN&gt; through the
        /// Error conversion, so a chain stops at its first error.
        /// </summary>
        public Result<TN> OnSuccess<TN>(Func<T, Result<TN>> onSuccess) => this.IsSuccess ? onSuccess(this.success) : this.failure;

        public void HandleError(Action<Error> onFailure)
        {
            // The null check runs even on success, so a null callback always throws.
            ArgumentNullException.ThrowIfNull(onFailure);
            if (!this.IsSuccess) onFailure(this.failure);
        }


        public static implicit operator Result<T>(T success) => new Result<T>(success);
        public static implicit operator Result<T>(Error error) => new Result<T>(error);
    }
}
