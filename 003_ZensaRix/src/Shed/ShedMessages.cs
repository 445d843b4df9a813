using System;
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
}
