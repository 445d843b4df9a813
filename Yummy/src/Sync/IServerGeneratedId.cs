using System;
using System.Threading.Tasks;
using Yummy.Types;

namespace Yummy.Sync
{
    /// <summary>
    /// Write queries that implement this interface
    /// <br></br>
    /// Pass a Guid along with an insert command, expect to that guid
    /// contained in a table created in the same transaction.
    /// Have that transaction return the Id. The id is then sent
    /// down the pipe with sync queries so that both server & client
    /// are aware of the Id generated, rather than consuming a new Id.
    /// <br></br>
    /// This avoids the duplication that would occur if the insert succeeded
    /// on central, but failed to make it back to the app 
    /// </summary>
    public interface IServerGeneratedId
    {
        /// <summary>
        /// Returns the id the server created for the given creation Guid.
        /// </summary>
        Task<int> GetAutoIdAsync(Guid creationGuid);
    }
}
