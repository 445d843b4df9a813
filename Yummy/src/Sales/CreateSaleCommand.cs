/*
 * Requests the opening of a sale: it carries a command id and the sale's primary info, and is
 * wrapped in an envelope keyed by the sale's guid.
 */
using System;
using Yummy.Types;

namespace Yummy.Sales
{
    public class CreateSaleCommand : IYummyCommand, IMessage
    {
        readonly Guid id;
        readonly SalePrimeInfo info;

        public CreateSaleCommand(Guid id, SalePrimeInfo info)
        {
            this.id = id;
            this.info = info;
        }

        public SaleOpenedEvent Accept(int saleId)
        {
            // Sets the id on the shared info object, so anyone holding Info sees it too; the event
            // reuses the command id rather than making a new one.
            info.SetSaleId(saleId);
            return new SaleOpenedEvent(this.id, info);
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<CreateSaleCommand>.Create(this, orgCode, username, stationName, info.SaleGuid);
        }

        public Guid Id
        {
            get { return id; }
        }

        public SalePrimeInfo Info
        {
            get { return info; }
        }
    }
}
