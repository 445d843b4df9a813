/*
 * Bundles cage records with the cage types that describe them.
 */
namespace Yummy.Picking;

public record CagePacket(IEnumerable<CageDto> Cages,
                         IEnumerable<CageType> CageTypes);
