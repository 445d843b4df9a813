/*
 * Declares the async employee read side on top of the basic summary query: DTOs for one employee,
 * a contractor, a recruiter or a list of ids, photos by size, work, visa and employment history,
 * accounts, and worker-level lookups by long worker id or by email. Some results come wrapped in
 * ResultMessage, while others come back as bare values or collections.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Types;
using Yummy.Worker;

namespace Yummy.Employees;

public interface IEmployeeQuery : IBasicQuery<EmployeeSummary, int>
{
    /// <summary>
    /// Maps an employee's creation Guid to a nullable person id.
    /// </summary>
    Task<int?> GetPersonIdAsync(Guid creationGuid);

    Task<OrgEmployeeDto> GetEmployeeDto(int employeeId);

    Task<ResultMessage<byte[]>> GetEmployeePhoto(int id, ImageSize size);

    Task<IEnumerable<OrgEmployeeDto>> GetDtosForContractor(int contractorId, YummyWeek week);

    Task<IEnumerable<OrgEmployeeDto>> GetDtosForRecruiter(int recruiterId, YummyWeek week);

    Task<ResultMessage<IEnumerable<OrgEmployeeDto>>> GetEmployeeDtos(int[] employeeIds);

    Task<SecondVisaWorkSummary> GetSecondVisaWorkSummary(int employeeId);

    Task<ResultMessage<IEnumerable<LastWorkedInfo>>> GetLastWorkedInfoAllAsync();

    Task<ResultMessage<IEnumerable<EmployeeWorkDay>>> GetWorkDaysAsync(int employeeId);

    Task<ResultMessage<IEnumerable<WorkerVisaInfo>>> GetExpiringVisasAsync();

    Task<ResultMessage<DateTime?>> GetStartDateAsync(int employeeId);

    Task<ResultMessage<IEnumerable<EmployeeAccount>>> GetAccounts(int employeeId);

    Task<ResultMessage<EmploymentHistory>> GetEmploymentHistory(int employeeId);

    /// <summary>
    /// Worker lookups take a long worker id, while employee lookups use an int employee id.
    /// </summary>
    Task<IEnumerable<WorkerFarmId>> GetWorkerFarms(long workerId);

    Task<ResultMessage<WorkerInfo>> GetWorkerInfo(long workerId);

    Task<ResultMessage<WorkerInfo>> GetWorkerInfo(string email);

    Task<IEnumerable<EmploymentBasis>> GetEmploymentBasesAsync();

    Task<ResultMessage<IEnumerable<TaxTableType>>> GetTaxTypesAsync();
}
