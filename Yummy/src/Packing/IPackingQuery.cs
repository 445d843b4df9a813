/*
 * Declares an async lookup of a pallet's auto-integer by its Guid.
 */
namespace Yummy.Packing
{
    using System.Threading.Tasks;

    public interface IPackingQuery
    {
        Task<int> GetPalletAutoIntegerAsync(System.Guid palletGuid);
    }
}
