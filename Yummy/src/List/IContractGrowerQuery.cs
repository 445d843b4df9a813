/*
 * Declares async fetches of all contract growers or of the primary one.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Types;

namespace Yummy.List;

public interface IContractGrowerQuery
{
    Task<IEnumerable<ContractGrower>> GetAllAsync();
    Task<ContractGrower> GetPrimaryAsync();
}
