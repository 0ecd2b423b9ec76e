/*
 * Models an outcome of success or error, and its generic subclass also carries a value. The
 * constructors are protected or internal, so code outside the assembly builds instances through
 * the static factories.
 */
namespace HRPayroll.Application.Common.Models;

public class Result
{
    public bool IsSuccess { get; }
    public string? Error { get; }
    public bool IsFailure => !IsSuccess;

    protected Result(bool isSuccess, string? error)
    {
        IsSuccess = isSuccess;
        Error = error;
    }

    public static Result Success() => new(true, null);
    public static Result Failure(string error) => new(false, error);

    public static Result<T> Success<T>(T value) => new(value, true, null);
    /// <summary>
    /// A failed Result&lt;T&gt; holds default! as its Value, so read Value only after checking
    /// IsSuccess.
    /// </summary>
    public static Result<T> Failure<T>(string error) => new(default!, false, error);
}

public class Result<T> : Result
{
    public T Value { get; }

    internal Result(T value, bool isSuccess, string? error) : base(isSuccess, error)
    {
        Value = value;
    }
}
