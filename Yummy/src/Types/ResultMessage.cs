
/*
 * Untyped success or failure outcome with a message, plus factory helpers that also build the
 * generic ResultMessage<T>.
 */
namespace Yummy.Types;

public class ResultMessage
{
    /// <summary>
    /// One shared instance is returned for every plain success. An example is Mediator.SendAsync
    /// when all handlers finish.
    /// </summary>
    public static ResultMessage EmptySuccess = new ResultMessage(true, string.Empty);

    private readonly bool success;
    private readonly string message;
    public ResultMessage(bool success, string message)
    {
        this.success = success;
        this.message = message;
    }

    public bool Success => success;
    public string Message => message;
    public static ResultMessage Succeed(string msg) => new ResultMessage(true, msg);
    public static ResultMessage Fail(string msg) => new ResultMessage(false, msg);
    public static ResultMessage<T> Succeed<T>(T result, string message = "") => new ResultMessage<T>(true, message, result);
    /// <summary>
    /// A null value gives a failed result carrying the message. Any other value gives a success.
    /// For example, Create&lt;string&gt;(null, "missing") fails with "missing".
    /// </summary>
    public static ResultMessage<T> Create<T>(T value, string message = null)
            => value is null ? ResultMessage<T>.Fail(message) : ResultMessage<T>.Succeed(value, message);


}
