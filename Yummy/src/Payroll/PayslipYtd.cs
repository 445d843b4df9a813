/*
 * Holds one employee's payslip and its year-to-date totals in a form protobuf-net can serialise,
 * and works out period and year-to-date pay amounts from them. Period amounts come from the
 * IPayCosts view, whose costs are the PayslipItems. Year-to-date amounts come from a
 * PayeePeriodTotals built over ItemsYtd and kept in the ytd field. The public constructor builds
 * that object at once, while an object made through the parameterless constructor gets it on the
 * first GetYtd call.
 */
using ProtoBuf;
using Yummy.Employees;
using Yummy.Payroll.Sessions;

namespace Yummy.Payroll;

[ProtoContract]
public class PayslipYtd : IPayrollCostSource, IPayCosts
{
    /// <summary>
    /// Parameterless path, as protobuf-net can use when deserialising; every collection starts
    /// empty so readers never meet null, and ytd stays null until GetYtd fills it.
    /// </summary>
    PayslipYtd()
    {
        PayslipItems = new List<PayslipItem>();
        ItemsYtd = new List<PayeeItemTotal>();
        PeriodAccruals = new List<PayeeAccrual>();
        EntitlementTotals = new List<PayeeAccrual>();
        AccountBalances = new List<EmployeeAccountBalance>();
        PieceworkRecords = new List<SessionPieceworkRecord>();
    }

    public PayslipYtd(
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
        string? employeeName,
        string? taxType,
        string? employmentBasisCode,
        int classificationLevel,
        IEnumerable<PayslipItem>? payslipItems,
        IEnumerable<PayeeItemTotal>? itemsYtd,
        IEnumerable<PayeeAccrual>? periodAccruals,
        IEnumerable<PayeeAccrual>? entitlementTotals,
        IEnumerable<EmployeeAccountBalance>? accountBalances,
        IEnumerable<SessionPieceworkRecord>? pieceworkRecords)
    {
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
        // The ! only silences the nullable warning, so a null name, tax type or basis code is
        // stored as null.
        EmployeeName = employeeName!;
        TaxType = taxType!;
        EmploymentBasisCode = employmentBasisCode!;
        ClassificationLevel = classificationLevel;
        // A null collection argument becomes an empty one, so GetCosts and GetPayCosts never
        // enumerate null.
        PayslipItems = payslipItems ?? [];
        ItemsYtd = itemsYtd ?? [];
        PeriodAccruals = periodAccruals ?? [];
        EntitlementTotals = entitlementTotals ?? [];
        AccountBalances = accountBalances ?? [];
        PieceworkRecords = pieceworkRecords ?? [];
        // Built from the already-defaulted ItemsYtd, so year-to-date totals are ready without a
        // GetYtd call.
        ytd = new PayeePeriodTotals(EmployeeId, ContractorId,ItemsYtd);
    }

    /// <summary>
    /// The ProtoMember numbers are the wire field tags that stored data is matched by, so an
    /// existing number must not be changed or given to another member.
    /// </summary>
    [ProtoMember(1)]
    public int PayslipId { get; private set; }

    [ProtoMember(2)]
    public DateTime CreatedAt { get; private set; }

    [ProtoMember(3)]
    public int EmployeeId { get; private set; }

    [ProtoMember(4)]
    public int ContractorId { get; private set; }

    [ProtoMember(5)]
    public int? RecruiterId { get; private set; }

    [ProtoMember(6)]
    public bool Finalised { get; private set; }

    [ProtoMember(7)]
    public DateTime PayPeriodStart { get; private set; }

    [ProtoMember(8)]
    public DateTime PayPeriodEnd { get; private set; }

    [ProtoMember(9)]
    public DateTime PaymentDate { get; private set; }

    [ProtoMember(10)]
    public string Notes { get; private set; }

    [ProtoMember(11)]
    public string? SuperFund { get; private set; }

    [ProtoMember(12)]
    public string? SuperMemberNumber { get; private set; }

    [ProtoMember(13)]
    public IEnumerable<PayslipItem> PayslipItems { get; init; }

    [ProtoMember(14)]
    public IEnumerable<PayeeItemTotal> ItemsYtd { get; init; }

    [ProtoMember(15)]
    public IEnumerable<PayeeAccrual> PeriodAccruals { get; init; }

    [ProtoMember(16)]
    public IEnumerable<PayeeAccrual> EntitlementTotals { get; init; }

    [ProtoMember(17)]
    public IEnumerable<EmployeeAccountBalance> AccountBalances { get; init; }
    [ProtoMember(18)]
    public string EmployeeName { get; private set; }

    [ProtoMember(19)]
    public string TaxType { get; private set; }

    [ProtoMember(20)]
    public string EmploymentBasisCode { get; private set; }

    [ProtoMember(21)]
    public int ClassificationLevel { get; private set; }

    [ProtoMember(22)]
    public IEnumerable<SessionPieceworkRecord> PieceworkRecords { get; init; }

    /// <summary>
    /// ProtoIgnore keeps these computed amounts out of the serialised data. The class declares no
    /// GrossPay or similar member itself, so the cast reaches the IPayCosts interface, whose costs
    /// are the payslip items from GetCosts.
    /// </summary>
    [ProtoIgnore]
    public decimal GrossPayAmount => ((IPayCosts)this).GrossPay;

    [ProtoIgnore]
    public decimal TaxAmount => ((IPayCosts)this).Tax;

    [ProtoIgnore]
    public decimal SuperGuaranteeAmount => ((IPayCosts)this).SuperGuarantee;

    [ProtoIgnore]
    public decimal NetPayAmount => ((IPayCosts)this).NetPay;

    [ProtoIgnore]
    public decimal ChildSupportDAmount => ((IPayCosts)this).ChildSupportDeduction;

    [ProtoIgnore]
    public decimal ChildSupportGAmount => ((IPayCosts)this).ChildSupportGarnishee;

    /// <summary>
    /// Going through GetYtd makes these work on deserialised objects too, where ytd starts null.
    /// </summary>
    [ProtoIgnore]
    public decimal GrossYtd => GetYtd().GrossPay;

    [ProtoIgnore]
    public decimal TaxYtd => GetYtd().Tax;

    [ProtoIgnore]
    public decimal SuperPayableYtd => GetYtd().SuperPayable;

    /// <summary>
    /// Not a ProtoMember, so it is never serialised.
    /// </summary>
    IPayCosts ytd;
    /// <summary>
    /// Both Apply methods ignore the command's contents and only set Finalised, so applying the
    /// same command twice changes nothing more.
    /// </summary>
    public void Apply(FinalisePayslipCommand cmd)
    {
        Finalised = true;
    }

    public void Apply(UnfinalisePayslipCommand cmd)
    {
        Finalised = false;
    }

    IEnumerable<ICost> IPayCosts.GetCosts()
        => PayslipItems.Cast<ICost>();

    IEnumerable<IPayCost> IPayrollCostSource.GetPayCosts()
        => PayslipItems.Cast<IPayCost>();

    public IPayCosts GetYtd()
    {
        // Once built, the same totals object is returned on every later call.
        if (ytd == null)
        {
            ytd = new PayeePeriodTotals(EmployeeId,ContractorId, ItemsYtd);
        }
        return ytd;
    }
}
