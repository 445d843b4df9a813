/*
 * Extends the basic punnet type query with async fetches of punnet pay rates and packaging costs,
 * each wrapped in a ResultMessage.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Packing;
using Yummy.Types;

namespace Yummy.List;

public interface IPunnetTypeQuery : IBasicQuery<PunnetType,int>
{
    Task<ResultMessage<IEnumerable<PunnetPayRate>>> GetRatesAsync();
    Task<ResultMessage<IEnumerable<Yummy.Packing.PackagingCost>>> GetPackagingCostsAsync();
}
