/*
 * Wraps an Azure Service Bus message sender so that event and command records can be sent with a
 * given serializer and a per-call timeout. Each overload re-encodes the record if its
 * serialization method differs from the client's, serialises it into a Service Bus message with a
 * matching content type, and sends it. Neither overload throws: every exception is logged and
 * returned as a failed ResultMessage carrying the exception text, which the syncer uses to end its
 * current pass.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Azure.ServiceBus;
using Microsoft.Azure.ServiceBus.Core;
using Yummy.Central;
using Yummy.Logging;
using Yummy.Serialisation;
using Yummy.Types;
using Message = Microsoft.Azure.ServiceBus.Message;

namespace GalviVan.EventStore;

public class AzureServiceBusClient
{
    private readonly IMessageSender sender;
    private readonly ILoggerFacade logger;
    private readonly IYummySerializer serializer;

    public AzureServiceBusClient(IYummySerializer serializer, IMessageSender sender, ILoggerFacade logger)
    {
        this.serializer = serializer;
        this.sender = sender;
        this.logger = logger;
    }

    public async Task<ResultMessage> SendMessageAsync(EventRecord eventRecord, int timeout)
    {
        try
        {
            //make sure the event is serialized using the same serializer that the client is using
            if (eventRecord.SerializationMethod != serializer.SerializationMethod)
            {
                eventRecord = eventRecord.ReEncode(serializer.SerializationMethod);
            }

            // The timeout is in milliseconds and is set on the shared sender before each send, so
            // 10000 gives a ten-second operation timeout that also holds for later sends until it
            // is set again.
            sender.OperationTimeout = TimeSpan.FromMilliseconds(timeout);
            // ContentType falls back to an empty string when the serialization method has no
            // mapped content type.
            var snmsg = new Message(serializer.Serialize(eventRecord))
            {
                ContentType = ContentType.GetFromSerializationMethod(serializer.SerializationMethod) ?? ""
            };
            var before = DateTime.Now;
            await sender.SendAsync(snmsg);
            var after = DateTime.Now;
            logger.Debug($"Azure event record sent for {(after - before).TotalMilliseconds} ms");
            return ResultMessage.Succeed("Success");
        }
        catch (Microsoft.Azure.ServiceBus.ServiceBusCommunicationException x) when (x.InnerException is System.Net.Sockets.SocketException y && y.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound)
        {
            //service bus apparently unreachable
            logger.Error("Can't connect to service bus. No internet");
            // Only a host-not-found socket error lands here, logged as a short message without the
            // exception; other failures fall through to the general handler.
            return ResultMessage.Fail(x.Message);
        }
        catch (Exception x)
        {
            logger.Error(x);
            return ResultMessage.Fail(x.Message);
        }
    }

    public async Task<ResultMessage> SendMessageAsync(CommandRecord commandRecord, int timeout)
    {
        //make sure the command is serialized using the same serializer that the client is using
        try
        {
            if (commandRecord.SerializationMethod != serializer.SerializationMethod)
            {
                commandRecord = commandRecord.ReEncode(serializer.SerializationMethod);
            }

            sender.OperationTimeout = TimeSpan.FromMilliseconds(timeout);
            // Commands differ from events only by carrying the label "command" on the message.
            var snmsg = new Microsoft.Azure.ServiceBus.Message(serializer.Serialize(commandRecord))
            {
                ContentType = ContentType.GetFromSerializationMethod(serializer.SerializationMethod) ?? "",
                Label = "command"
            };

            var before = DateTime.Now;
            await sender.SendAsync(snmsg);
            var after = DateTime.Now;
            logger.Debug($"Azure command record sent for {(after - before).TotalMilliseconds}");
            return ResultMessage.Succeed("Success");
        }
        catch (Exception x)
        {
            logger.Error(x);
            return ResultMessage.Fail(x.Message);
        }
    }

}
