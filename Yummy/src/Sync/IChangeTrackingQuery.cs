/*
 * Change-tracking reads for a record type: pull every record, pull the changes for a given version
 * number, or read the tracking status. Each result is wrapped in a ResultMessage.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Types;

namespace Yummy.Sync
{

    #region Change tracking
    // http://msdn.microsoft.com/en-US/library/bb726006.aspx
    public interface IChangeTrackingQuery<T>
    {
        Task<ResultMessage<IEnumerable<ChangeTrackingRecord<T>>>> PullAllAsync();
        Task<ResultMessage<IEnumerable<ChangeTrackingRecord<T>>>> PullChangesAsync(long version);
        Task<ResultMessage<ChangeTrackingStatus>> GetChangeTrackingStatus();
    }
    #endregion
}
