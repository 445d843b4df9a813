/*
 * Resolves an employee summary from an employee id, a worker id, a tag number at the current
 * location, or typed manual input. Two dictionaries are built from the employee list, one by
 * employee id and one grouping active employees by worker id, and both are replaced wholesale on
 * update. An AsyncLock serializes these replacements against lookups. The update methods are async
 * void, so callers cannot await them, and a change takes effect once the lock is acquired.
 */
using Yummy.Hardware;
using Yummy.Work;
using Nito.AsyncEx;

namespace Yummy.Employees
{
	public class WorkerIdentificator
	{
		private int currentLocationId;
		private Dictionary<int,EmployeeSummary> employeesMap;
		private TagNumberDomainModel tagNumberDomain;
		private Dictionary<Int64,IEnumerable<EmployeeSummary>> workerIdsMap;

		private readonly AsyncLock guard = new AsyncLock();
		
		public WorkerIdentificator(int currentLocationId, IEnumerable<EmployeeSummary> employees, TagNumberDomainModel tagNumberDomain)
		{
			this.currentLocationId = currentLocationId;

			RebuildEmployeeMaps(employees);

			this.tagNumberDomain = tagNumberDomain;
		}

		private void RebuildEmployeeMaps(IEnumerable<EmployeeSummary> employees)
		{
			// ToDictionary throws on a duplicate EmployeeId, so ids must be unique; inactive
			// employees can still be found through this map.
			employeesMap = employees.ToDictionary(a => a.EmployeeId);
			
			// Only active employees with a worker id are grouped here, since several employees can
			// share one worker id.
			workerIdsMap = employees.Where(a => a.WorkerId.HasValue && a.IsActive)
									.GroupBy(a => a.WorkerId.Value)
									.ToDictionary(a => a.Key, a => a.AsEnumerable());
		}

		public async void UpdateEmployeeList(IEnumerable<EmployeeSummary> employees)
		{
			using(await guard.LockAsync())
			{
				RebuildEmployeeMaps(employees);
			}
		}

		public async void UpdateTagNumbersList(TagNumberDomainModel tagNumberDomain)
		{
			using(await guard.LockAsync())
			{
				this.tagNumberDomain = tagNumberDomain;
			}
		}

		public async void UpdateCurrentLocation(int currentLocationId)
		{
			using(await guard.LockAsync())
			{
				this.currentLocationId = currentLocationId;
			}
		}

		public async Task<EmployeeSummary?> FindByEmployeeId(int employeeId)
		{
			using(await guard.LockAsync())
			{
				if(employeesMap.TryGetValue(employeeId, out var value))
				{
					return value;
				}
				else
				{
					return null;
				}
			}
		}

		public async Task<EmployeeSummary?> FindByWorkerId(Int64 workerId)
		{
			using(await guard.LockAsync())
			{
				if(workerIdsMap.TryGetValue(workerId, out var values))
				{
					// When several active employees share a worker id, the highest EmployeeId
					// wins: employees 7 and 12 under one worker id return 12.
					return values.OrderByDescending(a => a.EmployeeId).First();
				}
				else
				{
					return null;
				}
			}
		}

		public async Task<EmployeeSummary?> FindByWorkerIdAndEmployeeId(Int64 workerId, int employeeId)
		{
			using(await guard.LockAsync())
			{
				// An exact match needs the employee id to exist, be active and carry this worker
				// id.
				if(employeesMap.TryGetValue(employeeId, out var employeeSummary) 
								&& employeeSummary.WorkerId.HasValue
								&& employeeSummary.WorkerId.Value == workerId
								&& employeeSummary.IsActive)
				{
					return employeeSummary;
				}
			}

			// The lock is released before these calls because each one takes it again and
			// AsyncLock is not reentrant.
			var byWorkerId = await FindByWorkerId(workerId);

			if(byWorkerId is null)
			{
				// Falls back to the employee id alone, which may return an inactive employee or
				// one with a different worker id.
				return await FindByEmployeeId(employeeId);
			}
			else
			{
				return byWorkerId;
			}
		}

		public async Task<EmployeeSummary?> FindByTagNumber(int tagNumber)
		{
			// Reads the tag domain and location without the lock, then resolves the mapped
			// employee id through FindByEmployeeId.
			var optEmployeeId = tagNumberDomain.GetEmployeeId(tagNumber, currentLocationId);

			if(optEmployeeId.HasValue)
			{
				return await FindByEmployeeId(optEmployeeId.Value);
			}
			else
			{
				return null;
			}
		}

		public async Task<EmployeeSummary?> ParseEmployeeFromManualInput(
			string input,
			EmployeeManualEntryValidationType validationType)
		{
			// Any unlisted validation type yields null without parsing the input.
			var result = validationType switch
			{
				EmployeeManualEntryValidationType.EmployeeId
					=> await ManualFindByEmployeeId(input),
				EmployeeManualEntryValidationType.WorkerCode
					=> await ManualFindByWorkerCode(input),
				EmployeeManualEntryValidationType.TagNumber
					=> await ManualFindByTagNumber(input),
				_ => null
			};

			return result;
		}

		private async Task<EmployeeSummary?> ManualFindByEmployeeId(string input)
		{
			if(int.TryParse(input, out var employeeId))
			{
				return await FindByEmployeeId(employeeId);
			}
			else
			{
				return null;
			}
		}

		private async Task<EmployeeSummary?> ManualFindByWorkerCode(string input)
		{
			// Input that is not valid base-62 for an Int64 returns null instead of throwing, like
			// the integer parses in the other helpers.
			if(Base62.Int64TryParseBase62(input, out var parsedWorkerId))
			{
				return await FindByWorkerId(parsedWorkerId);
			}
			else
			{
				return null;
			}
		}

		private async Task<EmployeeSummary?> ManualFindByTagNumber(string input)
		{
			if(int.TryParse(input, out var tagNumber))
			{
				return await FindByTagNumber(tagNumber);
			}
			else
			{
				return null;
			}

		}
	}

}
