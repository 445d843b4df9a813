/*
 * Holds one employee's year-to-date payment summary under one contractor: header details plus
 * per-item totals and entitlement accruals, serialized with protobuf-net by member number. The
 * cost figures are not stored; they come from a PayeePeriodTotals built over ItemsYtd. The full
 * constructors build it at once, while the parameterless constructor leaves it null so GetYtd
 * builds it on first use. ToReal attaches item and accrual data to summary records, and its static
 * form matches that data by employee and contractor first.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using Yummy.Financial;
using Yummy.Types;
using System.Linq;

namespace Yummy.Payroll;

[ProtoContract]
public class PaymentSummaryYtd : IPayCosts
{
    /// <summary>
    /// Cached cost view over ItemsYtd; read it through GetYtd, because it is null after the
    /// parameterless constructor runs.
    /// </summary>
    private IPayCosts ytd;
    private PaymentSummaryYtd()
    {
        ItemsYtd = new List<PayeeItemTotal>();
        EntitlementTotals = new List<PayeeAccrual>();
    }
    public PaymentSummaryYtd(DateTime financialYearStart, int employeeId, string employeeName, int contractorId, int? recruiterId,
       DateTime paymentStartDate, DateTime paymentEndDate, string taxType, string employmentBasisCode,
        int classificationLevel, IEnumerable<PayeeItemTotal> itemsYtd, IEnumerable<PayeeAccrual> entitlementTotals)
    {
        FinancialYearStart = financialYearStart;
        EmployeeId = employeeId;
        EmployeeName = employeeName;
        ContractorId = contractorId;
        RecruiterId = recruiterId;
        PaymentStartDate = paymentStartDate;
        PaymentEndDate = paymentEndDate;
        TaxType = taxType;
        EmploymentBasisCode = employmentBasisCode;
        ClassificationLevel = classificationLevel;

        // A null sequence becomes empty, so the totals built below and any later enumeration never
        // see null.
        ItemsYtd = itemsYtd ?? [];
        EntitlementTotals = entitlementTotals ?? [];

        ytd = new PayeePeriodTotals(EmployeeId, ContractorId, ItemsYtd);
    }
    public PaymentSummaryYtd(DateTime financialYearStart, int employeeId, string employeeName, int contractorId, int? recruiterId,
        DateTime paymentStartDate, DateTime paymentEndDate, string taxType, string employmentBasisCode,
        int classificationLevel)
    {
        FinancialYearStart = financialYearStart;
        EmployeeId = employeeId;
        EmployeeName = employeeName;
        ContractorId = contractorId;
        RecruiterId = recruiterId;
        PaymentStartDate = paymentStartDate;
        PaymentEndDate = paymentEndDate;
        TaxType = taxType;
        EmploymentBasisCode = employmentBasisCode;
        ClassificationLevel = classificationLevel;

        ItemsYtd = [];
        EntitlementTotals = [];

        ytd = new PayeePeriodTotals(EmployeeId, ContractorId, ItemsYtd);
    }

    [ProtoMember(1)]
    public DateTime FinancialYearStart { get; private set; }
    [ProtoMember(2)]
    public int EmployeeId { get; private set; }
    [ProtoMember(3)]
    public string EmployeeName { get; private set; }
    [ProtoMember(4)]
    public int ContractorId { get; private set; }
    [ProtoMember(5)]
    public int? RecruiterId { get; private set; }
    [ProtoMember(6)]
    public DateTime PaymentStartDate { get; private set; }
    [ProtoMember(7)]
    public DateTime PaymentEndDate { get; private set; }
    [ProtoMember(8)]
    public string TaxType { get; private set; }
    [ProtoMember(9)]
    public string EmploymentBasisCode { get; private set; }
    [ProtoMember(10)]
    public int ClassificationLevel { get; private set; }
    [ProtoMember(11)]
    public IEnumerable<PayeeItemTotal> ItemsYtd { get; init; }
    [ProtoMember(12)]
    public IEnumerable<PayeeAccrual> EntitlementTotals { get; init; }
    [ProtoMember(13)]
    [ProtoIgnore]
    public decimal GrossPayAmount => ((IPayCosts)this).GrossPay;
    [ProtoIgnore]
    public decimal TaxAmount => ((IPayCosts)this).Tax;
    [ProtoIgnore]
    public decimal SuperGuaranteeAmount => ((IPayCosts)this).SuperGuarantee;
    [ProtoIgnore]
    public decimal NetPayAmount => ((IPayCosts)this).NetPay;

    /// <summary>
    /// The YTD figures come from PayeePeriodTotals, while the Amount properties above come from
    /// this object's own IPayCosts members.
    /// </summary>
    [ProtoIgnore]
    public decimal GrossYtd => GetYtd().GrossPay;
    [ProtoIgnore]
    public decimal TaxYtd => GetYtd().Tax;
    [ProtoIgnore]
    public decimal SuperPayableYtd => GetYtd().SuperPayable;

    public IEnumerable<ICost> GetCosts()
    {
        return GetYtd().GetCosts();
    }
    /// <summary>
    /// Builds the totals lazily when ytd is still null, then returns the same cached instance on
    /// later calls.
    /// </summary>
    private IPayCosts GetYtd()
    {
        if(ytd == null )
        {
            ytd = new PayeePeriodTotals(EmployeeId, ContractorId, ItemsYtd);
        }
        return ytd;
    }

    /// <summary>
    /// Returns a new summary with every header field copied and the given items and accruals in
    /// place of this one's. This instance is left unchanged.
    /// </summary>
    public PaymentSummaryYtd ToReal(IEnumerable<PayeeItemTotal> itemsYtd, IEnumerable<PayeeAccrual> entitlementTotals)
    {
        return new PaymentSummaryYtd(FinancialYearStart, EmployeeId, EmployeeName, ContractorId, RecruiterId, PaymentStartDate, PaymentEndDate,
            TaxType, EmploymentBasisCode, ClassificationLevel, itemsYtd, entitlementTotals);
    }

    /// <summary>
    /// Pairs each record with the item and accrual records whose EmployeeId and ContractorId both
    /// match it. For example, a summary for employee 7 under contractor 3 takes only rows with 7
    /// and 3; a row for employee 7 under contractor 4 goes elsewhere. A summary with no matching
    /// rows gets empty sequences. The Where/Select results are deferred LINQ queries, so they run
    /// when enumerated, not inside this loop.
    /// </summary>
    public static List<PaymentSummaryYtd> ToReal(IEnumerable<PaymentSummaryYtd> records, IEnumerable<PayeeItemTotalRecord> itemsYtd, IEnumerable<PayeeAccrualRecord> entitlementTotals)
    {
        var summaries = new List<PaymentSummaryYtd>();
        foreach(var p in records)
        {
            summaries.Add(p.ToReal(
                itemsYtd.Where(a => a.EmployeeId == p.EmployeeId && a.ContractorId == p.ContractorId).Select(a => new PayeeItemTotal(a.PayslipItemTypeId, a.Quantity, a.Amount, a.HoursWorked)),
                entitlementTotals.Where(a => a.EmployeeId == p.EmployeeId && a.ContractorId == p.ContractorId).Select(a => new PayeeAccrual(a.EmployeeId, a.ContractorId, a.EntitlementTypeId, a.Quantity))
            ));
        }
        return summaries;
    }
}
