/*
 * Wraps the YummyUser given at construction and exposes it read-only through User.
 */
using Yummy.Central;

namespace Yummy.App;

public class CentralAppSettings
{
    private readonly YummyUser user;

    public CentralAppSettings(YummyUser user)
    {
        this.user = user;
    }

    public YummyUser User => user;
}
