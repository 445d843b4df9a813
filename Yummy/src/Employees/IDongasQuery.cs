namespace Yummy.Employees;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Types;

/// <summary>
/// Donga housing: dongas, occupancy records and rent.
/// </summary>
public interface IDongasQuery
{
    //List dongas
    public Task<List<Donga>> GetDongasAsync();

    //Get current occupancy record for an employee
    public Task<DongaOccupancyRecord> GetDongaOccupancyRecordAsync(int employeeId);

    /// <summary>
    /// Earlier occupancy records, as opposed to the current one above.
    /// </summary>
    public Task<List<DongaOccupancyRecord>> GetPreviousOccupancyRecordsAsync(int employeeId);

    //Get employees occupying currently this donga
    public Task<List<EmployeeSummary>> GetDongaOccupants(int dongaId);

    //Get occupancy records for this donga
    public Task<List<DongaOccupancyRecord>> GetDongaOccupancyRecordsAsync(int dongaId);


    //Get list of dongas with occupancy info
    public Task<List<DongaOccupancyRecord>> GetDongasOccupancyOverviewAsync();
    /// <summary>
    /// Current rent information across all occupancy.
    /// </summary>
    public Task<List<RentInfoRecord>> GetCurrentRentInfoAsync();
    /// <summary>
    /// Weekly rent audit for one employee.
    /// </summary>
    public Task<List<WeeklyRentReport>> GetWeeklyRentAudit(int employeeId);


}
