/*
 * Declares an async lookup of the current YummyUser, wrapped in a ResultMessage.
 */
using System.Threading.Tasks;
using Yummy.Types;

namespace Yummy.Central;

public interface IAccountRepository
{
    Task<ResultMessage<YummyUser>> GetCurrentUserAsync();
}
