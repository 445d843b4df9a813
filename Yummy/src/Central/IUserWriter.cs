/*
 * Declares an async operation that creates a user from a username.
 */
using System.Threading.Tasks;

namespace Yummy.Central;

public interface IUserWriter
{
    Task Create(string username);
}
