/*
 * Answers punnet-issue queries, reading the local datastore when the requested week lies within
 * the locally kept window and otherwise asking the web query. Some queries always go to the web,
 * and the latest-quantity lookup is always local. It also consumes punnet events, applying each
 * change to the datastore first and then to the memstore. It keeps typed references to both
 * stores, alongside the base class, to reach their punnet-specific methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalviVan.DataStore;
using Yummy.Packing.PunnetIssue;
using Yummy.Payroll;
using Yummy.Performance;
using Yummy.Types;

namespace GalviVan.Packing.PunnetIssue
{
    public class PunnetIssueLocalQuery : SeriousLocalQuery<PackingPunnet, Guid>, IPunnetIssueQuery, IAsyncMessageConsumer<PunnetBalanceOpenedEvent>, IAsyncMessageConsumer<PunnetBalanceClosedEvent>,
        IAsyncMessageConsumer<PunnetsIssuedEvent>, IAsyncMessageConsumer<PunnetPackerDeletedEvent>,
        IAsyncMessageConsumer<PissuePunnetErasedEvent>,
        IAsyncMessageConsumer<BalancesRolledOverEvent>
    {
        /// <summary>
        /// Same instances passed to the base class, kept typed to reach GetPeriodAsync by employee,
        /// GetLatestQuantityAsync and MergeAsync.
        /// </summary>
        private readonly PackingPunnetDatastore fullDatastore;
        private readonly PackingPunnetMemStore fullMemstore;
        private readonly PunnetIssueWebQuery webQuery;

        public PunnetIssueLocalQuery(PackingPunnetDatastore datastore, PunnetIssueWebQuery webQuery, PackingPunnetMemStore memstore) : 
            base(datastore, memstore)
        {
            this.fullDatastore = datastore;
            this.fullMemstore = memstore;
            this.webQuery = webQuery;
        }
        public Task<ResultMessage<IEnumerable<PackingPunnet>>> GetPackingPunnetsAsync(WorkSessionVars sessionVars)
        {
            return webQuery.GetPackingPunnetsAsync(sessionVars);
        }

        public Task<ResultMessage<IEnumerable<PackingPunnet>>> GetPreviousClosingsAsync(WorkSessionVars sessionVars)
        {
            return webQuery.GetPreviousClosingsAsync(sessionVars);
        }

        public async Task<IEnumerable<PackingPunnet>> GetClosingsAsync(YummyWeek week)
        {
            // Awaited before choosing a source here; the week overload of GetPackingPunnetsAsync
            // does not do this.
            await initMemstore();
            // Local data is used only when the window start is strictly before the week's start,
            // so a week beginning exactly at the window start goes to the web. Local results are
            // then filtered to closings.
            if (this.KeepLocalWindowStart < new DateTimeOffset(week.Date))
            {
                return (await fullDatastore.GetPeriodAsync(new DateTimeOffset(week.Date), new DateTimeOffset(week.GetNextWeek().Date)))
                    .Where(a => a.IsClosing());
            }
            else
            {
                return await webQuery.GetClosingsAsync(week);
            }

        }

        public Task<int?> GetLatestQuantityAsync(int punnetTypeId)
        {

            // Always reads the local datastore, with no web fallback.
            return fullDatastore.GetLatestQuantityAsync(punnetTypeId);
        }

        public Task<IEnumerable<dynamic>> GetPackedVsSoldAsync(YummyWeek week)
        {
            return webQuery.GetPackedVsSoldAsync(week);
        }

        public Task<IEnumerable<PackerTotal>> GetPackerTotalsAsync(DateTime start, DateTime end)
        {
            return webQuery.GetPackerTotalsAsync(start, end);
        }

        public async Task<IEnumerable<PackingPunnet>> GetPackingPunnetsAsync(YummyWeek week)
        {

            if (this.KeepLocalWindowStart < new DateTimeOffset(week.Date))
            {
                return await fullDatastore.GetPeriodAsync(new DateTimeOffset(week.Date), new DateTimeOffset(
                     week.GetNextWeek().Date));
            }
            else
            {
                return await webQuery.GetPackingPunnetsAsync(week);
            }
        }

        public Task<PayRunState> GetPayRunStateAsync(YummyWeek week)
        {
            return webQuery.GetPayRunStateAsync(week);
        }

        public async Task ConsumeAsync(IEnvelope<PunnetsIssuedEvent> envelope)
        {
            // The issued, opened and closed handlers all convert the envelope into one
            // PackingPunnet and write it to both stores.
            var issue = PackingPunnet.From(envelope);
            await fullDatastore.InsertManyAsync(new[] { issue });
            this.fullMemstore.AddOrUpdate(issue);
        }

        public async Task ConsumeAsync(IEnvelope<PunnetBalanceOpenedEvent> envelope)
        {
            var opening = PackingPunnet.From(envelope);
            await fullDatastore.InsertManyAsync(new[] { opening });
            this.fullMemstore.AddOrUpdate(opening);
        }

        public async Task ConsumeAsync(IEnvelope<PunnetBalanceClosedEvent> envelope)
        {
            var reBalance = PackingPunnet.From(envelope);
            await fullDatastore.InsertManyAsync(new[] { reBalance });
            this.fullMemstore.AddOrUpdate(reBalance);
        }

        public async Task ConsumeAsync(IEnvelope<PunnetPackerDeletedEvent> envelope)
        {
            var msg = envelope.TBody;
            // Gathers every row for that employee from the week start through the following seven
            // days.
            var needUpdated = await fullDatastore.GetPeriodAsync(
                msg.WeekStart,
                (msg.WeekStart).AddDays(7),
                msg.EmployeeId);
            // All matching rows are removed from both stores by id.
            var guids = needUpdated.Select(a => a.PackingPunnetsId).ToArray();
            await fullDatastore.DeleteAsync(guids);
            fullMemstore.Delete(guids);
        }

        public async Task ConsumeAsync(IEnvelope<PissuePunnetErasedEvent> envelope)
        {
            var msg = envelope.TBody;
            // Null means all employees; rows are then narrowed to the erased punnet type on that
            // pack date.
            var all = (await fullDatastore.GetPeriodAsync(msg.PackDate, msg.PackDate.AddDays(1), null))
                .Where(a => a.PunnetTypeId == msg.PunnetTypeId);

            var dels = new List<Guid>();
            // When a target type is given, balances are deleted and issues are moved to the target
            // type and merged into both stores; without one, only balances are deleted and issues
            // stay as they were.
            if (msg.TargetPunnetTypeId != null)
            {
                dels.AddRange(all.Where(a => a.IsBalance).Select(a => a.PackingPunnetsId));

                var issues = all.Where(a => a.IsIssue()).ToList();
                foreach (var iss in issues)
                    iss.SwitchPunnetType(msg.TargetPunnetTypeId.Value);
                await fullDatastore.MergeAsync(issues);
                fullMemstore.Merge(issues);
            }
            else
            {
                dels.AddRange(all.Where(a => a.IsBalance).Select(a => a.PackingPunnetsId));
            }

            // Deletion runs after the merge, and rows that are neither balances nor issues are
            // left untouched.
            await fullDatastore.DeleteAsync(dels);
            fullMemstore.Delete(dels);
        }

        public async Task ConsumeAsync(IEnvelope<BalancesRolledOverEvent> envelope)
        {
        }
    }
}
