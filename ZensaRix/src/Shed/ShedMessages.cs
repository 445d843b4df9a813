using System;
using Yummy.App;
using Yummy.Types;

namespace ZensaRix.Shed
{
    /// <summary>
    /// Told on the message stream whenever the shed opens a sale (its guid) or leaves one (null),
    /// so that what guards pallets of the sale being worked on can follow it.
    /// </summary>
    public class SaleBeingWorkedOnMessage : IMessage
    {
        public SaleBeingWorkedOnMessage(Guid? saleGuid)
        {
            Id = Guid.NewGuid();
            SaleGuid = saleGuid;
        }

        public Guid Id { get; }
        public Guid? SaleGuid { get; }

        public IEnvelope Envelop(string orgCode, string username, string stationName) =>
            Envelope<SaleBeingWorkedOnMessage>.Create(this, orgCode, username, stationName);
    }

    /// <summary>Asks the shed to start building a new pallet.</summary>
    public class StartPalletBuildCommand { }

    /// <summary>Asks the shed to start opening a new sale.</summary>
    public class StartOpenSaleCommand { }
}

namespace ZensaRix.Sales
{
    /// <summary>Asks whoever holds sales to pull the latest sale changes.</summary>
    public class PullSaleChangesRequest : IMessage
    {
        public Guid Id { get; } = Guid.NewGuid();

        public IEnvelope Envelop(string orgCode, string username, string stationName) =>
            Envelope<PullSaleChangesRequest>.Create(this, orgCode, username, stationName);
    }

    /// <summary>Wraps a sale event as this user and station, typed so Sale.Apply finds its overload.</summary>
    public static class SaleEnvelope
    {
        public static IEnvelope<T> Envelop<T>(this T msg, FarmAppSettings app) where T : IMessage =>
            Envelope<T>.Create(msg, app.Org.Code, app.YummyUser.Username, app.StationName);
    }
}
