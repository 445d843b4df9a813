/*
 * Persists sale messages through one WriteAsync overload per envelope body type, covering two
 * commands and six events. The C# compiler chooses the overload from the envelope's static body
 * type.
 */
using System.Threading.Tasks;
using Yummy.Types;

namespace Yummy.Sales
{
    public interface ISaleWriter
    {
        Task WriteAsync(Envelope<EmailInvoiceCommand> env);
        Task WriteAsync(Envelope<PostSaleCommand> env);

        Task WriteAsync(Envelope<PalletAddedToSaleEvent> env);
        Task WriteAsync(Envelope<PalletRemovedFromSaleEvent> env);
        Task WriteAsync(Envelope<SaleDeletedEvent> env);
        Task WriteAsync(Envelope<SaleInfoChangedEvent> env);
        Task WriteAsync(Envelope<SaleOpenedEvent> env);
        Task WriteAsync(Envelope<SaleShippedEvent> env);
    }
}
