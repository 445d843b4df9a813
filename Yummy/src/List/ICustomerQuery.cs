/*
 * Declares an async GetAllAsync that returns Customer records.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Yummy.List
{
    public interface ICustomerQuery
    {
        Task<IEnumerable<Customer>> GetAllAsync();
    }
}
