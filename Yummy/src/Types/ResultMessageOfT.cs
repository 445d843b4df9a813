/*
 * Success or failure outcome that also carries a typed result value and a message.
 */
namespace Yummy.Types;

public class ResultMessage<T>
{
    private readonly bool success;
    private readonly string message;
    private readonly T result;

    public ResultMessage(bool success, string message, T result)
    {
        this.success = success;
        this.message = message;
        this.result = result;
    }

    public bool Success
    {
        get { return success; }
    }

    /// <summary>
    /// For a reference type T, FailedOrNull is the exact negation of SuccessWithValue.
    /// </summary>
    public bool FailedOrNull => !Success || Result is null;
    public bool SuccessWithValue => Success && Result is not null;

    public string Message
    {
        get { return message; }
    }

    /// <summary>
    /// For a value type T, result never equals null, so HasValue simply equals Success. For
    /// example, Fail gives an int result of 0 and HasValue false.
    /// </summary>
    public bool HasValue => success && result != null;

    public T Result
    {
        get { return result; }
    }

    public static ResultMessage<T> Succeed(T result, string message = "")
    {
        return new ResultMessage<T>(true, message, result);
    }

    public static ResultMessage<T> Fail(string message)
    {
        // A failed result always holds default(T): null for reference types, zero or empty values
        // for value types.
        return new ResultMessage<T>(false, message, default(T));
    }
}
