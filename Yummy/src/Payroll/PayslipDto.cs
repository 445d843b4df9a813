/*
 * A flat protobuf-net contract for Payslip, with public settable members and a parameterless
 * constructor so the serializer can create and fill it. FromReal copies a Payslip in, and ToReal
 * rebuilds one through the Payslip constructor. It has no recruiter member: FromReal drops
 * RecruiterId and ToReal passes null for it, so a payslip converted through this type comes back
 * without its recruiter.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Yummy.Payroll {
    
    /// <summary>
    /// AllPublic maps each public property to a serialized field, so adding or renaming one changes
    /// what is written and read.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PayslipDto {

        /// <summary>
        /// The serializer creates instances through this constructor, since the contract does not
        /// skip construction.
        /// </summary>
        public PayslipDto() {
        }

        public PayslipDto(
            int payslipId, 
            DateTime createdAt, 
            int employeeId, 
            int contractorId, 
            bool finalised,
            DateTime payPeriodStart, 
            DateTime payPeriodEnd, 
            DateTime paymentDate,
            string notes, 
            string superFund, 
            string superMemberNumber, 
            decimal? grossYtd,
            decimal? taxYtd,
            decimal? superYtd,
            bool? isWorkingHolidayMaker) {

            PayslipId = payslipId;
            CreatedAt = createdAt;
            EmployeeId = employeeId;
            ContractorId = contractorId;
            Finalised = finalised;
            PayPeriodStart = payPeriodStart;
            PayPeriodEnd = payPeriodEnd;
            PaymentDate = paymentDate;
            Notes = notes;
            SuperFund = superFund;
            SuperMemberNumber = superMemberNumber;
            GrossYtd = grossYtd;
            TaxYtd = taxYtd;
            SuperYtd = superYtd;
            IsWorkingHolidayMaker = isWorkingHolidayMaker;
        }

        public int PayslipId { get; set; }
        public DateTime CreatedAt { get; set; }
        public int EmployeeId { get; set; }
        public int ContractorId { get; set; }
        public bool Finalised { get; set; }
        public DateTime PayPeriodStart { get; set; }
        public DateTime PayPeriodEnd { get; set; }
        public DateTime PaymentDate { get; set; }
        /// <summary>
        /// Declared non-nullable but may hold null, since FromReal copies the nullable Payslip
        /// values as they are.
        /// </summary>
        public string Notes { get; set; }
        public string SuperFund { get; set; }
        public string SuperMemberNumber { get; set; }
        public decimal? GrossYtd { get; set; }
        public decimal? TaxYtd { get; set; }
        public decimal? SuperYtd { get; set; }
        public bool? IsWorkingHolidayMaker { get; set; }

        /// <summary>
        /// FromReal assigns the payslip's own sequence, not a copy. If it is null after reading,
        /// ToReal still yields an empty list because the Payslip constructor replaces null.
        /// </summary>
        public IEnumerable<PayslipItem> PayslipItems { get; set; }

        public Payslip ToReal() {

            return new Payslip(
                PayslipId,
                CreatedAt,
                EmployeeId,
                ContractorId,
                null,
                Finalised,
                PayPeriodStart,
                PayPeriodEnd,
                PaymentDate,
                Notes,
                SuperFund,
                SuperMemberNumber,
                GrossYtd,
                TaxYtd,
                SuperYtd,
                IsWorkingHolidayMaker,
                PayslipItems
            );
        }

        /// <summary>
        /// Copies every header value except RecruiterId; the items go in through the initializer
        /// because the constructor has no items parameter.
        /// </summary>
        public static PayslipDto FromReal(Payslip p) {
            return new PayslipDto(
                p.PayslipId, 
                p.CreatedAt, 
                p.EmployeeId, 
                p.ContractorId, 
                p.Finalised, 
                p.PayPeriodStart,
                p.PayPeriodEnd, 
                p.PaymentDate,
                p.Notes, 
                p.SuperFund, 
                p.SuperMemberNumber, 
                p.GrossYtd,
                p.TaxYtd,
                p.SuperYtd,
                p.IsWorkingHolidayMaker
            ) { 
                PayslipItems = p.PayslipItems
            };
        }
    }
}
