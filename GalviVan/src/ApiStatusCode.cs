/*
 * Outcomes an API call can be reported as, with Unknown as the default zero value.
 */
using Yummy.Types;

namespace GalviVan;

public enum ApiStatusCode
{
    Unknown,
    Good,
    NetworkError,
    ServerError,
    Unauthorised,
    Timeout,
    BadTime,
    SendError
}
