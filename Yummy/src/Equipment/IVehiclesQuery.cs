/*
 * Declares async fetches of all vehicles, or of trucks or tractors only.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Yummy.Equipment;

public interface IVehiclesQuery
{
    Task<IEnumerable<Vehicle>> GetAllAsync();

    Task<IEnumerable<Vehicle>> GetTrucks();

    Task<IEnumerable<Vehicle>> GetTractors();
}
