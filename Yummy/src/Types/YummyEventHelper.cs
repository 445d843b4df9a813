/*
 * Extension that wraps any event in a new envelope stamped with the given org, user and station
 * values.
 */
using Yummy.Types;

namespace Yummy.Types;

public static class YummyEventHelper
{
    public static IEnvelope Envelop<T>(this T msg, string orgCode, string username, string stationName) where T: IYummyEvent
    {
        return Envelope<T>.Create(msg, orgCode, username, stationName);
    }
}
