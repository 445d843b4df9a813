/*
 * Flattens a PackingPunnet into a row for display, adding the employee name, the punnet type
 * description and the employer name, each looked up from supplied lists. Action gives the row's
 * kind as Issue, Open or Close using the same flag rule as PackingPunnet, and the three Is methods
 * repeat that rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Yummy.Packing.PunnetIssue
{
    public class PackingPunnetDisplayVM
    {
        public PackingPunnetDisplayVM(Guid packingPunnetsId, int employeeId, string employeeName, DateTime issuedAt, int punnetTypeId, string punnetType, int quantity, bool isBalance, bool isBalanceOpening, string receipt, string stationName, DateTimeOffset? createdAt, string employerName)
        {
            PackingPunnetsId = packingPunnetsId;
            EmployeeId = employeeId;
            EmployeeName = employeeName;
            IssuedAt = issuedAt;
            PunnetTypeId = punnetTypeId;
            PunnetType = punnetType;
            Quantity = quantity;
            IsBalance = isBalance;
            IsBalanceOpening = isBalanceOpening;
            Receipt = receipt;
            StationName = stationName;
            CreatedAt = createdAt;
            EmployerName = employerName;
        }

        public Guid PackingPunnetsId { get; private set; }
        public int EmployeeId { get; private set; }
        public string EmployeeName { get; private set; }
        public DateTime IssuedAt { get; private set; }
        public int PunnetTypeId { get; private set; }
        public string PunnetType { get; private set; }
        public int Quantity { get; private set; }
        public bool IsBalance { get; private set; }
        public bool IsBalanceOpening { get; private set; }
        public string Receipt { get; private set; }
        public string StationName { get; private set; }
        public DateTimeOffset? CreatedAt { get; private set; }
        public string EmployerName { get; private set; }

        public string Action
        {
            get
            {
                // The checks run in order, so a row with IsBalance false reads Issue whatever
                // IsBalanceOpening holds.
                if (this.IsBalance == false) return "Issue";
                else if (this.IsBalanceOpening == false) return "Close";
                else return "Open";
            }
        }

        public bool IsIssue()
        {
            // Punnet issued.
            return this.IsBalance == false;
        }
        public bool IsOpening()
        {
            // Punnet opened.
            return this.IsBalance == true && this.IsBalanceOpening == true;
        }
        public bool IsClosing()
        {
            // Punnet closed.
            return this.IsBalance == true && this.IsBalanceOpening == false;
        }

        /// <summary>
        /// Each lookup takes the first match and yields null when nothing matches. An unknown
        /// punnet type gives a null PunnetType. An unknown employee gives a null name, and the
        /// employer lookup then compares contractor ids against null. CreatedAt is always null when
        /// built here.
        /// </summary>
        public static PackingPunnetDisplayVM From(PackingPunnet p, IEnumerable<Yummy.Employees.EmployeeSummary> employees, IEnumerable<List.PunnetType> punnetTypes, IEnumerable<Contractors.Contractor> contractors)
        {
            var punnetTypeName = punnetTypes.Where(a => a.PunnetTypeId == p.PunnetTypeId).Select(b => b.Description).FirstOrDefault();
            var emp = employees.FirstOrDefault(a => a.EmployeeId == p.EmployeeId);

            return new PackingPunnetDisplayVM(
                p.PackingPunnetsId, p.EmployeeId, emp?.DisplayName, p.IssuedAt, p.PunnetTypeId, punnetTypeName, p.Quantity, p.IsBalance, p.IsBalanceOpening, p.Receipt, p.StationName, null, contractors.FirstOrDefault(a => a.Id == emp?.ContractorId)?.ContractorName
            );
        }
    }
}
