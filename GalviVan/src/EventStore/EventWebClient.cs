using System;
using System.Threading.Tasks;
using System.Threading;
using Yummy.Central;
using Newtonsoft.Json;

using Yummy.Types;
using Yummy.Serialisation;

namespace GalviVan.EventStore
{
    /// <summary>
    /// Thin wrapper that posts event records to the central server's "event" path.
    /// </summary>
    public class EventWebClient
    {
        const string eventPath = "event";
        readonly YummyWebApiClient webapi;


        public EventWebClient(YummyWebApiClient api)
        {
            this.webapi = api;
        }

        /// <summary>
        /// Sends an event to the central event store
        /// </summary>
        /// <param name="record">event record</param>
        /// <param name="secTimeout">Maximum number of seconds to wait before aborting the attempt</param>
        public async Task<ResultMessage> SendAsync(EventRecord record,CancellationToken cancellationToken,int secTimeout)
        {
            return await webapi.PostAsync(eventPath, record,cancellationToken,secTimeout);
        }
    }
}
