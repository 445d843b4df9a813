/*
 * Serves employee data from three sources: summaries from the in-memory store used by the
 * SimpleLocalQuery base, detail and reference data from the web query, and images from the Azure
 * image client. It also consumes employee change messages. Each handler updates the in-memory
 * summary first and then passes the change to the data store, so memory reads show a change before
 * it is stored. The same memory store and data store instances are held both here and in the base
 * class.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using GalviVan.DataStore;
using Yummy.Serialisation;
using Yummy.Employees;
using Yummy.Types;
using Yummy.Worker;
using GalviVan.Azure;
using System;

namespace GalviVan.Employees
{
    public class EmployeeLocalQuery : SimpleLocalQuery<EmployeeSummary, int>, IEmployeeClient, IEmployeeQuery, IBasicQuery<EmployeeSummary, int>,
        IAsyncMessageConsumer<DeactivateEmployeeCommand>,
        IAsyncMessageConsumer<EmployeeActivatedEvent>,
        IAsyncMessageConsumer<ExpressEmployeeCreatedOperation>,
        IAsyncMessageConsumer<NotifyContractorChangedOperation>,
        IAsyncMessageConsumer<NotifySummaryChangedOperation>,
        IEmployeeImageQuery
    {
        /// <summary>
        /// Same instances as the base class's stores, kept with their concrete types for the
        /// message handlers.
        /// </summary>
        private readonly EmployeeMemoryStore mstore;
        private readonly EmployeeDataStore store;
        private readonly EmployeeWebQuery webQ;
        private readonly EmployeeAzureClient azureClient;

        public EmployeeLocalQuery(EmployeeDataStore datastore,
            EmployeeMemoryStore memstore,
            EmployeeWebQuery webQ,
            EmployeeAzureClient employeeAzureClient) : base(datastore, memstore)
        {
            mstore = memstore;
            store = datastore;
            this.webQ = webQ;
            this.azureClient = employeeAzureClient;
        }

        /// <summary>
        /// From here through GetWorkerInfo, calls pass straight to the web query and do not touch
        /// the memory or data store.
        /// </summary>
        public Task<int?> GetPersonIdAsync(Guid creationGuid)
            => webQ.GetPersonIdAsync(creationGuid);

        public Task<OrgEmployeeDto> GetEmployeeDto(int employeeId)
            => webQ.GetEmployeeDto(employeeId);

        public Task<ResultMessage<IEnumerable<OrgEmployeeDto>>> GetEmployeeDtos(int[] employeeIds)
            => webQ.GetEmployeeDtos(employeeIds);

        public Task<IEnumerable<Employee>> GetDetails(int contractorId, YummyWeek week)
            => webQ.GetDetails(contractorId, week);

        public Task<IEnumerable<OrgEmployeeDto>> GetDtosForContractor(int contractorId, YummyWeek week)
            => webQ.GetDtosForContractor(contractorId, week);

        public Task<SecondVisaWorkSummary> GetSecondVisaWorkSummary(int employeeId)
            => webQ.GetSecondVisaWorkSummary(employeeId);

        public Task<ResultMessage<IEnumerable<LastWorkedInfo>>> GetLastWorkedInfoAllAsync()
            => webQ.GetLastWorkedInfoAllAsync();

        public Task<IEnumerable<Employee>> GetForRecruiter(int recruiterId, YummyWeek week)
            => webQ.GetForRecruiter(recruiterId, week);

        public Task<IEnumerable<OrgEmployeeDto>> GetDtosForRecruiter(int recruiterId, YummyWeek week)
            => webQ.GetDtosForRecruiter(recruiterId, week);

        public Task<ResultMessage<IEnumerable<EmployeeWorkDay>>> GetWorkDaysAsync(int employeeId)
            => webQ.GetWorkDaysAsync(employeeId);

        public Task<ResultMessage<IEnumerable<WorkerVisaInfo>>> GetExpiringVisasAsync()
         => webQ.GetExpiringVisasAsync();

        public Task<ResultMessage<DateTime?>> GetStartDateAsync(int employeeId)
         => webQ.GetStartDateAsync(employeeId);

        public Task<ResultMessage<IEnumerable<EmployeeAccount>>> GetAccounts(int employeeId)
         => webQ.GetAccounts(employeeId);

        public Task<ResultMessage<EmploymentHistory>> GetEmploymentHistory(int employeeId)
         => webQ.GetEmploymentHistory(employeeId);

        public Task<IEnumerable<WorkerFarmId>> GetWorkerFarms(long workerId)
         => webQ.GetWorkerFarms(workerId);

        public Task<ResultMessage<WorkerInfo>> GetWorkerInfo(long workerId)
        => webQ.GetWorkerInfo(workerId);

        public Task<ResultMessage<WorkerInfo>> GetWorkerInfo(string email)
            => webQ.GetWorkerInfo(email);

        /// <summary>
        /// Reports failure instead of calling out when the query was built without an image client.
        /// </summary>
        public async Task<ResultMessage<byte[]>> GetEmployeePhoto(int id, ImageSize size)
        {
            if (azureClient is null)
                return ResultMessage<byte[]>.Fail("no azure client");
            return await azureClient.DownloadPhoto(id, size);
        }
        public Task<ResultMessage<byte[]>> GetFace(int id)
            => azureClient.GetFace(id);
        public Task<ResultMessage<byte[]>> GetPhoto(int id)
            => azureClient.GetPhoto(id);

        public EmployeeSummary GetEmployeeSummaryByWorkerId(long workerId)
        {
            // Several summaries can share a worker id. Active ones sort first, then the highest
            // EmployeeId. For example, for employees 10 (inactive), 12 (active) and 15 (active),
            // the result is 15. If none match, the result is null.
            var result = this.memstore
                .GetAll()
                .Where(a => a.WorkerId == workerId)
                .OrderByDescending(a => a.IsActive)
                .ThenByDescending(a => a.EmployeeId)
                .FirstOrDefault();
            return result;
        }

        public bool WorksForEmployer(int employeeId, int contractorId)
        {
            var emp = memstore.Get(employeeId);
            // Checks only the in-memory summaries, so an id with no summary there gives false.
            return emp is not null && emp.ContractorId == contractorId;
        }

        public Task<IEnumerable<EmploymentBasis>> GetEmploymentBasesAsync()
        => webQ.GetEmploymentBasesAsync();

        public Task<ResultMessage<IEnumerable<TaxTableType>>> GetTaxTypesAsync()
        => webQ.GetTaxTypesAsync();

        public Task ConsumeAsync(IEnvelope<DeactivateEmployeeCommand> message)
        {
            // Assumes the employee is already in the memory store. The summary there is changed in
            // place by applying the command's Accept() result, and then the same message goes to
            // the data store.
            var summ = this.mstore.Get(message.TBody.EmployeeId);
            summ.Apply(message.TBody.Accept());
            return this.store.ConsumeAsync(message);
        }
        public Task ConsumeAsync(IEnvelope<EmployeeActivatedEvent> message)
        {
            var summ = this.mstore.Get(message.TBody.EmployeeId);
            summ.Apply(message.TBody);
            return this.store.ConsumeAsync(message);
        }
        public async Task ConsumeAsync(IEnvelope<ExpressEmployeeCreatedOperation> message)
        {
            var emp = message.TBody.GetEmployeeSummary();
            // A worker link already held is kept, as the data store keeps it.
            var held = this.mstore.Get(emp.EmployeeId);
            if (held is not null)
                emp = new EmployeeSummary(emp.EmployeeId, emp.FirstName, emp.LastName, emp.KnownAs, emp.IsActive, emp.ContractorId, emp.RecruiterId, held.WorkerId);
            this.mstore.AddOrUpdate(emp);
            await this.store.ConsumeAsync(message);
        }
        public async Task ConsumeAsync(IEnvelope<NotifyContractorChangedOperation> message)
        {
            var emp = message.TBody.Summary;
            // Puts the summary into memory and then merges it into the data store as a one-element
            // batch; NotifySummaryChangedOperation below is handled the same way.
            this.mstore.AddOrUpdate(emp);
            await this.store.MergeAsync(new[] { emp });
        }
        public async Task ConsumeAsync(IEnvelope<NotifySummaryChangedOperation> message)
        {
            var emp = message.TBody.Summary;
            this.mstore.AddOrUpdate(emp);
            await this.store.MergeAsync(new[] { emp });
        }
    }
}
