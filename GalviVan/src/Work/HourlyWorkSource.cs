/*
 * Three work sources that differ only in display name and URL slug, each querying the work report
 * endpoint through WorkSourceWebQuery with its own slug.
 */
using Yummy.Serialisation;
using Yummy.Types;
using Yummy.Work;

namespace GalviVan.Work;

public class HourlyWorkSource : WorkSourceWebQuery
{
    public HourlyWorkSource(YummyWebApiClient webapi):base(webapi,"Hourly","hourly")
    {
    }
}

public class PickPayWorkSource : WorkSourceWebQuery
{
    public PickPayWorkSource(YummyWebApiClient webapi) : base(webapi,"Picking Pay","pickpay")
    {
    }
}

public class PieceWorkSource : WorkSourceWebQuery
{
    public PieceWorkSource(YummyWebApiClient webapi) : base(webapi,"Piece Work","piecework")
    {
    }
}
