using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Types;

namespace Yummy.Sync
{
    #region Simple Sync
    // no TableRecord, must be disposable
    // The records themselves needn't implement TableRecord in any way
    // just with a Guid, CreatedInOnSite
    // http://msdn.microsoft.com/en-US/library/ff657829.aspx
    public interface IBasicSyncQuery<T>
    {
        /// <summary>
        /// A single full pull with no version or time filter.
        /// </summary>
        Task<ResultMessage<IEnumerable<T>>> PullAllAsync();
    }
    #endregion
}
