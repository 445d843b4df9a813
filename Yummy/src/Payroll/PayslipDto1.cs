/*
 * The same flat protobuf-net contract for Payslip as PayslipDto, with RecruiterId added, so a
 * payslip converted with FromReal and back with ToReal keeps its recruiter. The serializer creates
 * instances through the parameterless constructor and fills them through the public setters.
 * ToReal then builds the Payslip through its constructor, which turns a null item list into an
 * empty one.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Yummy.Payroll {
    
    /// <summary>
    /// Each public property becomes a serialized field, RecruiterId included, so data written by
    /// this type carries the recruiter.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PayslipDto1 {

        /// <summary>
        /// Used by the serializer to create instances, since the contract does not skip
        /// construction.
        /// </summary>
        public PayslipDto1() {
        }

        public PayslipDto1(
            int payslipId, 
            DateTime createdAt, 
            int employeeId, 
            int contractorId, 
            int? recruiterId,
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
            RecruiterId = recruiterId;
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

        public IEnumerable<PayslipItem> PayslipItems { get; set; }

        /// <summary>
        /// Null when the payslip has no recruiter; the value passes unchanged through both
        /// conversions.
        /// </summary>
        public int? RecruiterId { get; set; }

        public Payslip ToReal() {

            return new Payslip(
                PayslipId,
                CreatedAt,
                EmployeeId,
                ContractorId,
                RecruiterId,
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
        /// Items are set through the initializer and refer to the payslip's own sequence rather
        /// than a copy.
        /// </summary>
        public static PayslipDto1 FromReal(Payslip p) {
            return new PayslipDto1(
                p.PayslipId, 
                p.CreatedAt, 
                p.EmployeeId, 
                p.ContractorId, 
                p.RecruiterId,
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
