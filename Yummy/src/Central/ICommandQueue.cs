/*
 * Declares a queue of CommandRecord items keyed by message Guid: records are enqueued, peeked
 * while unprocessed, begun with a timeout, given status updates, then marked handled or failed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Yummy.Central;

public interface ICommandQueue
{
    Task Enqueue(CommandRecord cmd);
    Task<IEnumerable<CommandRecord>> PeekUnprocessed();
    Task BeginToHandle(Guid messageGuid, TimeSpan timeOut, string statusMessage = "Processing...");
    Task UpdateStatus(Guid messageGuid, string statusMessage);
    Task MarkAsHandled(Guid messageGuid, string statusMessage);
    Task MarkAsFailed(Guid messageGuid, string statusMessage);
    /// <summary>
    /// QueryStatus yields a nullable tuple of two flags and a status string for one Guid.
    /// </summary>
    Task<(bool, bool, string)?> QueryStatus(Guid messageGuid);
    Task<IEnumerable<CommandRecord>> PeekProcessing(string orgCode = null, string commandType = null);
    Task<int> FailTimeOuts();
}
