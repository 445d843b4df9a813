/*
 * Fetches employee and worker data from the web API under the "employee" route. Most methods build
 * a route from ids, or from a contractor or recruiter plus a year and week, and call the API
 * client. Some return raw values that may be null. Others return ResultMessages decoded as Json or
 * Protobuf. Single-summary and photo lookups throw NotSupportedException. Employment bases come
 * from a local list, with no web call.
 */
using Yummy.Employees;
using Yummy.Serialisation;
using Yummy.Types;
using Yummy.Worker;
using Yummy.Employees;

namespace GalviVan.Employees;

public class EmployeeWebQuery : IEmployeeQuery
{
    private const string path = "employee";
    private readonly YummyWebApiClient webapi;

    public EmployeeWebQuery(YummyWebApiClient api)
    {
        webapi = api;
    }

    /// <summary>
    /// Not supported here; callers must use GetAllAsync.
    /// </summary>
    public Task<EmployeeSummary> GetAsync(int id)
    {
        throw new NotSupportedException();
    }

    public async Task<IEnumerable<EmployeeSummary>> GetAllAsync() => await webapi.GetAsync<IEnumerable<EmployeeSummary>>($"{path}/");
    
	public async Task<int?> GetPersonIdAsync(Guid personGuid)
	{
		// A failed result becomes null, so callers get either a person id or nothing.
		var result = await webapi.GetResultMessageAsync<int?>($"{path}/personid/{personGuid}");
		if (result.Success == false) { return null; }
		return result.Result!.Value;
    }
    
    public async Task<OrgEmployeeDto?> GetEmployeeDto(int employeeId)
    {
	    return await webapi.GetAsync<OrgEmployeeDto>($"{path}/employeedto/{employeeId}");
    }
    
    /// <summary>
    /// Photos are not served by this query and the method always throws.
    /// </summary>
    public Task<ResultMessage<byte[]>> GetEmployeePhoto(int id, ImageSize size)
    {
	    throw new NotSupportedException();
    }
    
    public async Task<IEnumerable<Employee>?> GetDetails(int contractorId, YummyWeek week)
    {
	    // The week is split into its year and week number as two route segments.
	    return await webapi.GetAsync<IEnumerable<Employee>>($"{path}/details/{contractorId}/{week.Year}/{week.Week}");
    }

    public async Task<IEnumerable<OrgEmployeeDto>?> GetDtosForContractor(int contractorId, YummyWeek week)
    {
	    return await webapi.GetAsync<IEnumerable<OrgEmployeeDto>>($"{path}/dtosforcontractor/{contractorId}/{week.Year}/{week.Week}");
    }

    public async Task<IEnumerable<Employee>?> GetForRecruiter(int recruiterId, YummyWeek week)
    {
	    return await webapi.GetAsync<IEnumerable<Employee>?>($"{path}/recruiterpayrun/{recruiterId}/{week.Year}/{week.Week}");
    }

    public async Task<IEnumerable<OrgEmployeeDto>?> GetDtosForRecruiter(int recruiterId, YummyWeek week)
    {
	    return await webapi.GetAsync<IEnumerable<OrgEmployeeDto>?>($"{path}/dtosforrecruiter/{recruiterId}/{week.Year}/{week.Week}");
    }

    public async Task<ResultMessage<IEnumerable<OrgEmployeeDto>?>> GetEmployeeDtos(int[] employeeIds)
    {
	    // Uses POST so the id array travels in the request body. The literal route matches the
	    // path constant.
	    return await webapi.PostAsync<int[], IEnumerable<OrgEmployeeDto>?>("employee/employeedtos", employeeIds);
    }

    public async Task<SecondVisaWorkSummary?> GetSecondVisaWorkSummary(int employeeId)
    {
	    // Failure collapses to null and discards the error message.
	    var result = await webapi.GetExpectResultMessageAsync<SecondVisaWorkSummary?>($"{path}/secondvisa/{employeeId}", SerializationMethod.Json);
	    return result.Success == false ? null : result.Result!;
    }

    /// <summary>
    /// Takes no id and returns last-worked information for all employees in one Protobuf call.
    /// </summary>
    public async Task<ResultMessage<IEnumerable<LastWorkedInfo>>>GetLastWorkedInfoAllAsync() => await webapi.GetExpectResultMessageAsync<IEnumerable<LastWorkedInfo>>("employee/lastworked",SerializationMethod.Protobuf);

    public async Task<ResultMessage<IEnumerable<EmployeeWorkDay>>> GetWorkDaysAsync(int employeeId)
    {
	    return await webapi.GetExpectResultMessageAsync<IEnumerable<EmployeeWorkDay>>($"{path}/workdays/{employeeId}", SerializationMethod.Protobuf);
    }

    public async Task<ResultMessage<IEnumerable<WorkerVisaInfo>>> GetExpiringVisasAsync()
    {
	    return await webapi.GetExpectResultMessageAsync<IEnumerable<WorkerVisaInfo>>($"employee/expiringvisas", SerializationMethod.Json);
	    
    }

    public async Task<ResultMessage<DateTime?>> GetStartDateAsync(int employeeId)
    {
	    return await webapi.GetExpectResultMessageAsync<DateTime?>($"{path}/startdate/{employeeId}", SerializationMethod.Json);
    }

    public async Task<ResultMessage<IEnumerable<EmployeeAccount>>> GetAccounts(int employeeId)
    {
	    return await webapi.GetExpectResultMessageAsync<IEnumerable<EmployeeAccount>>($"{path}/accounts/{employeeId}", SerializationMethod.Protobuf);
    }
    
    public async Task<ResultMessage<EmploymentHistory>> GetEmploymentHistory(int employeeId)
    {
	    return await webapi.GetExpectResultMessageAsync<EmploymentHistory>($"{path}/employmenthistory/{employeeId}", SerializationMethod.Protobuf);
    }
    
    /// <summary>
    /// Returns the raw deserialised list with no ResultMessage wrapper.
    /// </summary>
    public async Task<IEnumerable<WorkerFarmId>> GetWorkerFarms(long workerId)
    {
	    return await webapi.GetAsync<IEnumerable<WorkerFarmId>>($"{path}/workerfarms/{workerId}");
    }
    public async Task<ResultMessage<WorkerInfo>> GetWorkerInfo(long workerId)
    {
	    return await webapi.GetExpectResultMessageAsync<WorkerInfo>($"{path}/workerinfo/{workerId}", SerializationMethod.Json);
    }

    /// <summary>
    /// Shares the workerinfo route with the id overload; the email fills the last segment as is.
    /// </summary>
    public async Task<ResultMessage<WorkerInfo>> GetWorkerInfo(string email)
    {
	    return await webapi.GetExpectResultMessageAsync<WorkerInfo>($"{path}/workerinfo/{email}", SerializationMethod.Json);
    }

    public Task<IEnumerable<EmploymentBasis>> GetEmploymentBasesAsync()
    {
	    // Served from the standard list in memory, wrapped in a completed task with no web call.
	    return Task.FromResult(EmploymentBasis.GetStandardList());
    }

    public async Task<ResultMessage<IEnumerable<TaxTableType>>> GetTaxTypesAsync()
    {
	    // Tax table types are read over the employee route and decoded as Protobuf.
	    return await webapi.GetExpectResultMessageAsync<IEnumerable<TaxTableType>> ($"{path}/taxtypes", SerializationMethod.Protobuf);
    }
}
