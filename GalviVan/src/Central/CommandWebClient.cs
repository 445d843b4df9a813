/*
 * Sends command records to the web API, either for immediate execution under app/command or for
 * queuing under app/commandQueue. As a message consumer, it turns each command envelope into a
 * Protobuf record. It then skips operations, queues commands marked as queued and posts the rest
 * directly. A failed post throws.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Yummy.Central;
using Yummy.Serialisation;
using Yummy.Types;

namespace GalviVan.Central;

public class CommandWebClient : IAsyncMessageConsumer<IYummyCommand>
{
    private readonly YummyWebApiClient webapi;
    const string commandPath = "app/command";
    const string commandQueuePath = "app/commandQueue";

    public CommandWebClient(YummyWebApiClient api)
    {
        webapi = api;
    }

    public Task<ResultMessage> ExecuteAsync(CommandRecord record)
    {
        return webapi.PostAsync(commandPath, record);
        
    }
    public Task<ResultMessage> ExecuteAsync(CommandRecord record, CancellationToken cancellationToken, int msTimeout)
    {
        // The timeout arrives in milliseconds and is passed on in whole seconds by integer
        // division, so 2500 becomes 2.
        return webapi.PostAsync(commandPath, record, cancellationToken, msTimeout / 1000);
    }
    public Task<ResultMessage> EnqueueAsync(CommandRecord record)
    {
        return webapi.PostAsync(commandQueuePath, record);
    }

    public async Task ConsumeAsync(IEnvelope<IYummyCommand> env)
    {
        var record = CommandRecord.FromEnvelope(env, SerializationMethod.Protobuf);
        Console.WriteLine("caught a {0}, posting to server", record.CommandType);
        ResultMessage res; 
        // Operations are tested first, so a body that is both an operation and a queued command is
        // never posted.
        if (env.TBody is IYummyOperation) {
            Console.WriteLine("...it's an operation, ignore it");
            res = ResultMessage.EmptySuccess;
        } else if (env.TBody is IYummyQueuedCommand) {
            Console.WriteLine("...where it will be queued");
            res = await webapi.PostAsync(commandQueuePath, record);
        } else
            res = await webapi.PostAsync(commandPath, record, 25);
        // A failed post surfaces as an exception carrying the server's message.
        if (!res.Success)
            throw new Exception(res.Message);
    }
}
