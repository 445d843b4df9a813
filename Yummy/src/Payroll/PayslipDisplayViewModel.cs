/*
 * Presents one payslip for binding. FromPayslip takes a PayslipYtd and lookup lists, resolves the
 * contractor, recruiter, employment basis and each item, and copies every sub-list into its own
 * ObservableCollection. Most header properties read straight through to the stored PayslipYtd,
 * while contractor and address details are copied at build time. Finalise and unfinalise commands
 * are passed to that PayslipYtd and followed by a change notification; deleting an item only edits
 * the item collection. The WasAt methods test where the items were worked.
 */
using System.Collections.ObjectModel;
using Yummy.Contractors;
using Yummy.Employees;
using Yummy.List;
using Yummy.Payroll.Sessions;
using Yummy.Types;
using Yummy.Work;

namespace Yummy.Payroll;

public class PayslipDisplayViewModel : BindableBase, IPayrollCostSource {
    /// <summary>
    /// Set only by FromPayslip; an instance made any other way throws on the first property that
    /// reads it.
    /// </summary>
    private PayslipYtd payslipYtd = null!;

    public decimal GrossPayAmount => ((IPayCosts)this).GrossPay;
    public decimal TaxAmount => ((IPayCosts)this).Tax;
    public decimal SuperPayableAmount => ((IPayCosts)this).SuperPayable;
    public decimal SuperGuaranteeAmount => ((IPayCosts)this).SuperGuarantee;
    public decimal NetPayAmount => ((IPayCosts)this).NetPay;

    /// <summary>
    /// Exact, case-sensitive match on the tax type code; any other value, including different
    /// casing, gives false.
    /// </summary>
    public bool IsWorkingHolidayMaker => TaxType == "whm";

    public int PayslipId => payslipYtd.PayslipId;
    public DateTime CreatedAt => payslipYtd.CreatedAt;
    public int EmployeeId => payslipYtd.EmployeeId;
    public string EmployeeName => payslipYtd.EmployeeName;
    public int ContractorId => payslipYtd.ContractorId;
    public int? RecruiterId => payslipYtd.RecruiterId;
    public DateTime PayPeriodStart => payslipYtd.PayPeriodStart;
    public DateTime PayPeriodEnd => payslipYtd.PayPeriodEnd;
    public DateTime PaymentDate => payslipYtd.PaymentDate;
    public string? Notes => payslipYtd.Notes;
    public string? SuperFund => payslipYtd.SuperFund;
    public string? SuperMemberNumber => payslipYtd.SuperMemberNumber;
    public decimal? GrossYtd => payslipYtd.GrossYtd;
    public decimal? TaxYtd => payslipYtd.TaxYtd;
    public decimal? SuperYtd => payslipYtd.SuperPayableYtd;
    public string TaxType => payslipYtd.TaxType;
    public string? EmploymentBasisCode => payslipYtd.EmploymentBasisCode;

    public string ContractorName { get; private set; } = null!;
    public string BusinessName { get; private set; } = null!;
    public string? ContractorABN { get; private set; }
    public string? ContractorStreet { get; private set; }
    public string ContractorSuburb { get; private set; } = null!;
    public string ContractorState { get; private set; } = null!;
    public string ContractorPostcode { get; private set; } = null!;
    public string? RecruiterName { get; private set; }
    public string? EmployerName => EmployeeSummary.GetEmployerName(ContractorName, RecruiterName);
    public bool Finalised => payslipYtd.Finalised;

    public string EmploymentBasisDescription { get; private set; } = null!;
    public string ClassificationLevel { get; private set; } = null!;

    public ObservableCollection<PayslipItemDisplayViewModel> PayslipItems { get; set; } = null!;
    public ObservableCollection<PayeeItemTotalDisplay> ItemsYtd { get; set; } = null!;

    public ObservableCollection<PayeeEntitlementDisplay> Entitlements { get; private set; } = null!;

    public ObservableCollection<EmployeeAccountBalance> AccountBalances { get; private set; } = null!;

    public ObservableCollection<SessionPieceworkRecord> PieceworkRecords { get; private set; } = null!;

    public PayslipYtd GetPayslip() {
        return payslipYtd;
    }

    /// <summary>
    /// Items without a location never match, and a location with no OrgCode counts as defaultHost.
    /// Example: with host and defaultHost both "A", an item at a location whose OrgCode is null
    /// counts as a match.
    /// </summary>
    public bool WasAtHost(string host, string defaultHost) {
        return PayslipItems.Any(i => i.Location != null && (i.Location.OrgCode ?? defaultHost) == host);
    }

    /// <summary>
    /// An item with no location yields null, which never equals an id, so it is skipped.
    /// </summary>
    public bool WasAtLocation(int locationId) {
        return PayslipItems.Any(i => i.Location?.Id == locationId);
    }

    /// <summary>
    /// An empty id array gives false.
    /// </summary>
    public bool WasAtRegion(int[] locationIds) {
        return PayslipItems.Any(i => i.Location != null && locationIds.Contains(i.Location.Id));
    }

    /// <summary>
    /// Finalised is computed from the PayslipYtd, so bound views learn of the change only from this
    /// explicit notification.
    /// </summary>
    public void Apply(FinalisePayslipCommand cmd) {
        payslipYtd.Apply(cmd);
        OnPropertyChanged(nameof(Finalised));
    }

    public void Apply(UnfinalisePayslipCommand cmd) {
        payslipYtd.Apply(cmd);
        OnPropertyChanged(nameof(Finalised));
    }

    /// <summary>
    /// SingleOrDefault throws if two items share the id; if none matches, null is passed to Remove,
    /// which leaves the collection unchanged and returns false.
    /// </summary>
    public void Apply(DeletePayslipItemCommand cmd) {
        PayslipItems.Remove(PayslipItems.SingleOrDefault(a => a.PayslipItemId == cmd.PayslipItemId)!);
    }

    /// <summary>
    /// The lookup lists must contain the payslip's contractor and every item's type, because those
    /// lookups use First and Single and throw when nothing matches.
    /// </summary>
    public static PayslipDisplayViewModel FromPayslip(PayslipYtd payslip, IEnumerable<Contractor> contractors,
        IEnumerable<PayslipItemType> types, IEnumerable<TimesheetActivity> activities,
        IEnumerable<Location> locations, IEnumerable<Division> divisions) {

        var payslipItems = new ObservableCollection<PayslipItemDisplayViewModel>();
        var pits = new ObservableCollection<PayeeItemTotalDisplay>();
        var entitlements = new ObservableCollection<PayeeEntitlementDisplay>();
        var accountBalances = new ObservableCollection<EmployeeAccountBalance>();
        var piecework = new ObservableCollection<SessionPieceworkRecord>();

        foreach (var p in payslip.PayslipItems) {
            payslipItems.Add(PayslipItemDisplayViewModel.FromPayslipItem(p, types, activities, locations, divisions));
        }
        foreach (var p in payslip.ItemsYtd) {
            pits.Add(PayeeItemTotalDisplay.From(p, types));
        }
        foreach (var p in PayeeEntitlementDisplay.From(payslip.PeriodAccruals, payslip.EntitlementTotals)) {
            entitlements.Add(p);
        }
        foreach (var p in payslip.AccountBalances) {
            accountBalances.Add(p);
        }
        foreach (var p in payslip.PieceworkRecords) {
            piecework.Add(p);
        }

        var contractor = contractors.First(a => a.Id == payslip.ContractorId);
        // A recruiter id missing from the contractor list leaves RecruiterName null rather than
        // throwing.
        var recruiter = payslip.RecruiterId.HasValue ?
            contractors.FirstOrDefault(a => a.Id == payslip.RecruiterId.Value) :
            null;

        // A blank or whitespace business name falls back to the contractor name. An employment
        // basis code not in the standard list leaves the description null. The level is formatted
        // as text, so 2 becomes "Level 2".
        var vm = new PayslipDisplayViewModel() {

            payslipYtd = payslip,
            ContractorName = contractor.ContractorName,
            BusinessName = string.IsNullOrWhiteSpace(contractor.BusinessName) ? contractor.ContractorName : contractor.BusinessName,
            ContractorABN = contractor.ABN.ToString(),
            ContractorStreet = contractor.BusinessStreet,
            ContractorSuburb = contractor.BusinessCity,
            ContractorState = contractor.BusinessState,
            ContractorPostcode = contractor.BusinessPostcode.ToString(),
            RecruiterName = recruiter?.ContractorName,
            EmploymentBasisDescription = EmploymentBasis.GetStandardList()
                .FirstOrDefault(a => a.Code == payslip.EmploymentBasisCode)?.Description!,
            ClassificationLevel = $"Level {payslip.ClassificationLevel}",

            PayslipItems = payslipItems,
            ItemsYtd = pits,
            Entitlements = entitlements,
            AccountBalances = accountBalances,
            PieceworkRecords = piecework
        };

        return vm;
    }

    /// <summary>
    /// Items whose type was not resolved are left out of the costs handed to the interfaces.
    /// </summary>
    IEnumerable<ICost> IPayCosts.GetCosts() {
        return PayslipItems.Where(a => a.ItemType != null).Cast<ICost>();
    }

    IEnumerable<IPayCost> IPayrollCostSource.GetPayCosts() {
        return PayslipItems.Where(a => a.ItemType != null).Cast<IPayCost>();
    }
}
