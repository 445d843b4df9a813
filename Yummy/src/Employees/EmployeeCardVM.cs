/*
 * Builds card models for printing employee ID cards from EmployeeSummary records. CreateFrom looks
 * up each employee's contractor and recruiter names in the supplied contractor list. It runs those
 * names and the farm name through EmployeeCardPrintOptionsVM.GetOptions and feeds the result into
 * the constructor. As a result, the card's ContractorName, RecruiterName, EmployerName and
 * FarmName hold print-ready text rather than raw data. Name-based values such as ShortName and
 * DisplayName are computed by EmployeeSummary on each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.Contractors;
using Yummy.Worker;

namespace Yummy.Employees
{
    public class EmployeeCardVM
    {
        private int? employeeId;
        private long? workerId;
        private string firstName;
        private string lastName;
        private string knownAs;
        private string passportNumber;

        /// <summary>
        /// A non-null employerName is used as is; otherwise it is derived from the contractor and
        /// recruiter names. A null workerId leaves WorkerCode null, and a null farmIds becomes an
        /// empty list, so FarmIds is never null.
        /// </summary>
        public EmployeeCardVM(int employeeId, long? workerId, string firstName, string lastName, string knownAs, string contractorName, string recruiterName, string farmName, object idImage = null, string passportNumber = null, string employerName = null, IEnumerable<WorkerFarmId> farmIds = null)
        {
            this.employeeId = employeeId;
            this.workerId = workerId;
            this.WorkerCode = workerId != null ? EmployeeSummary.GetWorkerCode((long)workerId) : null;
            this.firstName = firstName;
            this.lastName = lastName;
            this.knownAs = knownAs;
            this.ContractorName = contractorName;
            this.RecruiterName = recruiterName;
            this.FarmName = farmName;
            this.IdCardImage = idImage;
            this.passportNumber = passportNumber;
            this.EmployerName = employerName ?? EmployeeSummary.GetEmployerName(this.ContractorName, this.RecruiterName);
            this.FarmIds = farmIds ?? new List<WorkerFarmId>();
        }

        public object IdCardImage { get; set; }
        public int? EmployeeId => employeeId;
        public long? WorkerId => workerId;
        public string WorkerCode { get; private set; }
        public string FirstName => firstName;
        public string LastName => lastName;
        public string KnownAs => knownAs;
        /// <summary>
        /// Recomputed on every read from the stored name parts.
        /// </summary>
        public string ShortName => EmployeeSummary.GetShortName(FirstName, LastName, KnownAs);
        public bool IsActive { get; private set; }
        public DateTime? DateOfBirth { get; private set; }
        public string ContractorName { get; private set; }
        public string RecruiterName { get; private set; }
        public string PassportNumber => passportNumber;
        public string FarmName { get; private set; }
        public string IdDisplay => this.EmployeeId == null ? "[new]" : this.EmployeeId.ToString();
        public string DisplayName => EmployeeSummary.GetDisplayName(this.FirstName, this.LastName, this.KnownAs);
        public string EmployerName { get; private set; }
        public IEnumerable<WorkerFarmId> FarmIds { get; private set; }

        /// <summary>
        /// Builds all cards eagerly into a list, one per summary, in input order.
        /// </summary>
        public static IEnumerable<EmployeeCardVM> CreateFrom(IEnumerable<EmployeeSummary> summs, IEnumerable<Contractor> contractors, EmployeeCardPrintOptionsVM options, string farmName)
        {
            var results = new List<EmployeeCardVM>();
            foreach (var s in summs)
            {
                var card = EmployeeCardVM.CreateFrom(s, contractors, options, farmName);
                results.Add(card);
            }

            return results;
        }

        /// <summary>
        /// First throws InvalidOperationException when no contractor matches ContractorId, whereas
        /// a missing recruiter only yields a null name.
        /// </summary>
        public static EmployeeCardVM CreateFrom(EmployeeSummary employee, IEnumerable<Contractor> contractors, EmployeeCardPrintOptionsVM options, string farmName)
        {
            var (contractorName, reqName, employerName, farmLabelName) = options.GetOptions(
                contractors.First(a => a.Id == employee.ContractorId).ContractorName,
                contractors.FirstOrDefault(a => a.Id == employee.RecruiterId)?.ContractorName,
                farmName);

            // farmLabelName is the print label, such as "for Hill" or "", so the card's FarmName
            // is not the raw farm name. Because employerName is passed here, the constructor
            // derives it again only when that value is null.
            return new EmployeeCardVM(employee.EmployeeId, employee.WorkerId, employee.FirstName, employee.LastName, employee.KnownAs, contractorName, reqName, farmLabelName, employerName: employerName);
        }
    }
}
