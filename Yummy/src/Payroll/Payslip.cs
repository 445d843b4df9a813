/*
 * Holds one employee's payslip for a pay period: header values, year-to-date figures and line
 * items, serialized by protobuf-net from its fields. Gross, tax, super and net amounts are not
 * stored. They are read through the IPayCosts interface, and the class offers its items to that
 * interface and to IPayrollCostSource as cost records. After construction, only the Apply methods
 * and the item setter change it.
 */
using ProtoBuf;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Yummy.Payroll;

/// <summary>
/// AllFields serializes each field, private ones included, so the private setters do not keep
/// values from being restored.
/// </summary>
[ProtoContract(ImplicitFields = ImplicitFields.AllFields, SkipConstructor = true)]
public class Payslip : IPayrollCostSource, IPayCosts {
    public Payslip(
        int payslipId, 
        DateTime createdAt, 
        int employeeId, 
        int contractorId, 
        int? recruiterId,
        bool finalised,
        DateTime payPeriodStart, 
        DateTime payPeriodEnd, 
        DateTime paymentDate,
        string? notes, 
        string? superFund, 
        string? superMemberNumber, 
        decimal? grossYtd,
        decimal? taxYtd,
        decimal? superYtd,
        bool? isWorkingHolidayMaker,
        IEnumerable<PayslipItem> payslipItems) {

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

        // A null sequence becomes empty, so the cost methods and amount properties can enumerate
        // without a null check.
        PayslipItems = payslipItems ?? [];
    }
    public int PayslipId { get; private set; }
    public DateTime CreatedAt { get; private set;  }
    public int EmployeeId { get; private set; }
    public int ContractorId { get; private set; }
    public int? RecruiterId { get; private set; }
    public bool Finalised { get; private set; }
    public DateTime PayPeriodStart { get; private set; }
    public DateTime PayPeriodEnd { get; private set; }
    public DateTime PaymentDate { get; private set; }
    public string? Notes { get; private set; }
    public string? SuperFund { get; private set; }
    public string? SuperMemberNumber { get; private set; }
    public decimal? GrossYtd { get; private set; }
    public decimal? TaxYtd { get; private set; }
    public decimal? SuperYtd { get; private set; }
    public bool? IsWorkingHolidayMaker { get; private set; }
    /// <summary>
    /// Unlike the other properties this one has a public setter, so a later assignment is not
    /// covered by the constructor's empty-list default.
    /// </summary>
    public IEnumerable<PayslipItem> PayslipItems { get; set;  }

    /// <summary>
    /// protobuf-net skips the constructor and reads an empty item list back as none, so the list
    /// is made empty again as the constructor does.
    /// </summary>
    [ProtoAfterDeserialization]
    private void afterProtobuf() => PayslipItems ??= [];

    /// <summary>
    /// The totals are not declared in this class, so they are reached through the IPayCosts type
    /// and given plain names here.
    /// </summary>
    public decimal GrossPayAmount => ((IPayCosts)this).GrossPay;
    public decimal TaxAmount => ((IPayCosts)this).Tax;
    public decimal SuperPayableAmount => ((IPayCosts)this).SuperPayable;
    public decimal NetPayAmount => ((IPayCosts)this).NetPay;

    /// <summary>
    /// Sets the flag whatever its current value, so applying the command twice leaves the payslip
    /// finalised.
    /// </summary>
    public void Apply(FinalisePayslipCommand cmd) {
        Finalised = true;
    }

    /// <summary>
    /// Clears the flag; a payslip that was not finalised stays as it was.
    /// </summary>
    public void Apply(UnfinalisePayslipCommand cmd) {
        Finalised = false;
    }

    /// <summary>
    /// Sums Quantity over items with a positive amount whose type id is below 30 or is the overtime
    /// wage type, leaving out piece-rate wage items, then rounds to two places. Example: qualifying
    /// quantities 7.5 and 0.333 plus a zero-amount item of 4 give 7.833, returned as 7.83.
    /// </summary>
    public static decimal GetPaidHours(IEnumerable<PayslipItem> payslipItems) {
        return Math.Round(
            payslipItems
                .Where(a => a.Amount > 0.00m)
                .Where(a => a.PayslipItemTypeId < 30
                    || a.PayslipItemTypeId == (int)PayslipItemTypes.OvertimeWage)
                .Where(a => a.PayslipItemTypeId != (int)PayslipItemTypes.PieceRateWage)
                .Sum(b => b.Quantity ?? 0.00m)
            , 2);
    }

    /// <summary>
    /// Unlike GetPaidHours, the amount is not checked, so zero or negative items still add their
    /// hours; null hours count as 0.
    /// </summary>
    public static decimal GetWorkedHours(IEnumerable<PayslipItem> payslipItems) {
        return Math.Round(payslipItems
            .Where(a => a.PayslipItemTypeId <= (int)PayslipItemTypes.MaxGross)
            .Sum(b => b.HoursWorked ?? 0.00m), 2);
    }

    /// <summary>
    /// Cast is deferred, so each enumeration reads whatever PayslipItems holds at that moment.
    /// </summary>
    IEnumerable<ICost> IPayCosts.GetCosts() {
        return PayslipItems.Cast<ICost>();
    }

    IEnumerable<IPayCost> IPayrollCostSource.GetPayCosts() {
        return PayslipItems.Cast<IPayCost>();
    }
}
