/*
 * Declares async lookups of YummyUser records: one by username, wrapped in a ResultMessage, or all
 * of them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Types;

namespace Yummy.Central;

public interface IUserQuery
{
    Task<ResultMessage<YummyUser>> GetAsync(string username);
    Task<IEnumerable<YummyUser>> GetAllAsync();
}
