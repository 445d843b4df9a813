using System.Collections.Generic;
using System.Threading.Tasks;

namespace Yummy.Types
{
    /// <summary>
    /// An implementation of this interface should provide the
    /// basic querying facilities needed to interact with a
    /// relation in the database.
    /// This should be customised as much as possible - this is
    /// meant as a bare minimum for functions that interact with
    /// a standard table.
    /// 
    /// NOTE 1: This is exceptionally basic, at the time of writing
    /// I haven't made accomodations for
    /// namespace (which should probably happen)
    /// or nullable tables.
    /// 
    /// NOTE 2: This hasn't been applied to any existing entities yet -
    /// it's a way to format new entities.
    /// Also, it doesn't match any existing ones... These are more convenience
    /// than special formatting at the moment.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="PK"></typeparam>
    public interface IBasicQuery<T, PK>
    {
        /// <summary>
        /// GetAsync takes any PK, and GetAllAsync returns the whole table.
        /// </summary>
        Task<T> GetAsync(PK key);  // not defining as IEquatable<PK> since we may accept a set of PK
        Task<IEnumerable<T>> GetAllAsync();
        // Do not define interface for SaveAsync since it requires a dynamic statement using T
    }

    /// <summary>
    /// The same key lookup as IBasicQuery, but wrapped in ResultMessage, plus a lookup for several
    /// keys at once.
    /// </summary>
    public interface IBasicSingleQuery<T, PK>
    {
        Task<ResultMessage<T>> GetAsync(PK key);  // not defining as IEquatable<PK> since we may accept a set of PK
        /// <summary>
        /// Fetches every row whose primary key is in the given set.
        /// </summary>
        Task<ResultMessage<IEnumerable<T>>> GetMultipleByPrimaryKeyAsync(IEnumerable<PK> keys);
    }
}
