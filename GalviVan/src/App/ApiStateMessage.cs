
/*
 * Pairs an API status code with a message. OK means the status is Good.
 */
namespace GalviVan.App;

public class ApiStateMessage
{
    public ApiStateMessage(ApiStatusCode status, string message)
    {
        Status = status;
        Message = message;
    }
    public ApiStatusCode Status { get; private set; }
    public string Message { get; private set; }
    public bool OK => Status == ApiStatusCode.Good;
    /// <summary>
    /// Only NetworkError and SendError count as offline, so any other failing status still reports
    /// Online as true.
    /// </summary>
    public bool Online => Status != ApiStatusCode.NetworkError && Status != ApiStatusCode.SendError;
}
