/*
 * Answers packed-tray queries from two sources. Double scans, packed-versus-sold figures and
 * GetPeriodAsync go to the web query. GetPackedTraysAsync reads the local datastore instead.
 * Consuming PackTraysScannedEvent writes the scanned trays to the datastore and then merges them
 * into the memory store, which keeps both local copies in step with the event stream.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using GalviVan.DataStore;
using Yummy.Packing;
using Yummy.Types;

namespace GalviVan.Packing
{
    public class PackedTrayLocalQuery : SeriousLocalQuery<PackedTray, Guid>, ITrayPackingQuery, Yummy.Types.IAsyncMessageConsumer<PackTraysScannedEvent>
    {
        private readonly PackedTrayWebQuery webQuery;
        private int shiftHours;

        public PackedTrayLocalQuery(
            PackedTrayDatastore datastore,
            PackedTrayWebQuery webQuery,
            PackedTrayMemStore memstore
            ) : base(datastore, memstore)
        {
            this.webQuery = webQuery;
        }

        public Task<IEnumerable<PackedTray>> GetDoubleScansAsync(DateTime startDate, DateTime endDate)
        {
            return webQuery.GetDoubleScansAsync(startDate, endDate);
        }

        public async Task<ResultMessage<IEnumerable<PackedTray>>> GetPeriodAsync(DateTime startDate, DateTime endDate)
        {
            // Both ends move by shiftHours before the call, so with a shift of 3 a range starting
            // at midnight starts at 03:00. The DateTimeOffset is built from the DateTime's Kind,
            // and .DateTime drops the offset again.
            var start = new DateTimeOffset(startDate).AddHours(shiftHours);
            var end = new DateTimeOffset(endDate).AddHours(shiftHours);
            return await webQuery.GetPeriodAsync(start.DateTime, end.DateTime);
        }

        public async Task<IEnumerable<PackedTray>> GetPackedTraysAsync(DateTime startDate, DateTime endDate)
        {
            var start = new DateTimeOffset(startDate).AddHours(shiftHours);
            var end = new DateTimeOffset(endDate).AddHours(shiftHours);
            // GetBeginning is awaited before the period read, so the datastore call runs only
            // after it completes.
            await datastore.GetBeginning();
            return await datastore.GetPeriodAsync(start, end);
        }

        public Task<IEnumerable<(string trayLabel, int packed, int sold)>> GetPackedVsSoldAsync(DateTime startDate, DateTime endDate)
        {
            return webQuery.GetPackedVsSoldAsync(startDate, endDate);
        }

        public async Task ConsumeAsync(Yummy.Types.IEnvelope<PackTraysScannedEvent> message)
        {
            var cmd = message.TBody;
            // The insert comes first. If it throws, the merge is skipped and the memory store does
            // not get trays the datastore lacks.
            await datastore.InsertManyAsync(cmd.Trays);
            memstore.Merge(cmd.Trays);
        }

    }
}
