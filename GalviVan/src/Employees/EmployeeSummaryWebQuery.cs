/*
 * Reads employee summaries from the web API for change-tracking sync. It can fetch a full list,
 * changes since a version, every record, and the tracking status. The tracking calls use Protobuf
 * and turn any exception into a failed ResultMessage carrying its message. GetAllAsync lets
 * exceptions propagate.
 */
using Yummy.Employees;
using Yummy.Serialisation;
using Yummy.Sync;
using Yummy.Types;
using Yummy.Employees;

namespace GalviVan.Employees;

public class EmployeeSummaryWebQuery : IEmployeeSummaryClientWebQuery
{
	private readonly YummyWebApiClient webapi;
	private readonly string path = "employee";

	public EmployeeSummaryWebQuery(YummyWebApiClient webapi)
	{
		this.webapi = webapi;
	}
	public Task<EmployeeSummary> GetAsync(int id)
	{
		// Single-summary lookup is not offered by this query and always throws.
		throw new NotSupportedException();
	}

	public async Task<IEnumerable<EmployeeSummary>> GetAllAsync() => await webapi.GetAsync<IEnumerable<EmployeeSummary>>($"{path}/");

	public async Task<ResultMessage<IEnumerable<ChangeTrackingRecord<EmployeeSummary>>>> PullChangesAsync(long version)
	{
		try
		{
			// Asks for records changed after the given version; the version is placed directly in
			// the route.
			return await webapi.GetExpectResultMessageAsync<IEnumerable<ChangeTrackingRecord<EmployeeSummary>>>($"{path}/pullchanges/proto/{version}", SerializationMethod.Protobuf);
		}
		catch (Exception ex)
		{
			return ResultMessage<IEnumerable<ChangeTrackingRecord<EmployeeSummary>>>.Fail(ex.Message);
		}
	}

	public async Task<ResultMessage<ChangeTrackingStatus>> GetChangeTrackingStatus()
	{
		try
		{
			return await webapi.GetExpectResultMessageAsync<ChangeTrackingStatus>($"{path}/trackingstatus", SerializationMethod.Protobuf);
		}
		catch (Exception ex)
		{
			return ResultMessage<ChangeTrackingStatus>.Fail(ex.Message);
		}
	}

	public async Task<ResultMessage<IEnumerable<ChangeTrackingRecord<EmployeeSummary>>>> PullAllAsync()
	{
		try
		{
			// Returns every record in change-tracking form, for a full resync rather than an
			// incremental one.
			return await webapi.GetExpectResultMessageAsync<IEnumerable<ChangeTrackingRecord<EmployeeSummary>>>($"{path}/pullall/proto", SerializationMethod.Protobuf);
		}
		catch (Exception ex)
		{
			return ResultMessage<IEnumerable<ChangeTrackingRecord<EmployeeSummary>>>.Fail(ex.Message);
		}
	}
}
