using GalviVan.EventStore;
using Yummy.Central;
using Yummy.Logging;
using Yummy.Types;

namespace GalviVan.Central;

/// <summary>
/// Registers the main message stream's consumers: events go to the local event store and then the
/// event syncer, commands go to the central server through the command client.
/// </summary>
public static class MessageConfig
{
    public static void RegisterMainStreamConsumers(IMessageStream m, IClientEventStore eventStore, IEventSyncer eventSyncer, Organisation organisation, CommandWebClient commandClient, ILoggerFacade logger)
    {
        EventMessageConfig.RegisterConsumers(m, eventStore, eventSyncer);
        CentralMessageConfig.RegisterConsumers(m, commandClient);
    }
}
