/*
 * Payroll accrual records for employee and contractor entitlements, plus a fixed catalog of three
 * entitlement types that display models use to turn a type Id into its description.
 */
namespace Yummy.Payroll;

public record PayeeAccrual(int EmployeeId, int ContractorId, int EntitlementTypeId, decimal Quantity);

public record PayeeAccrualRecordFull(int Id, int PayslipId, int EmployeeId, int ContractorId, DateTime AccrualDate, int EntitlementTypeId, decimal Quantity, DateTimeOffset CreatedAt);
public record PayeeAccrualRecord(int PayslipId, int EmployeeId, int ContractorId, int EntitlementTypeId, decimal Quantity);

public record EntitlementType(int Id, string Description, string Unit) {
    static EntitlementType[]? allEntitlements;

    public static EntitlementType[] GetEntitlements() {
        // The array is built on the first call only; every later call returns the same cached
        // array.
        allEntitlements ??= [
            AnnualLeave,
            PersonalLeave,
            TimeOffInLieu,
        ];
        return allEntitlements;
    }

    /// <summary>
    /// Each access creates a new instance, but record equality compares values, so it equals the
    /// cached catalog entry.
    /// </summary>
    public static EntitlementType AnnualLeave { get => new(1, "Annual Leave", "Hours"); }
    public static EntitlementType PersonalLeave { get => new(2, "Personal Leave", "Hours"); }
    public static EntitlementType TimeOffInLieu { get => new(3, "TOIL", "Hours"); }
}

public record PayeeAccrualDisplayVM(int EmployeeId, int ContractorId, int EntitlementTypeId, string Description, decimal Quantity) {
    public static PayeeAccrualDisplayVM From(PayeeAccrual acc) {
        // The first catalog entry with a matching Id supplies the text; for example, Id 3 yields
        // "TOIL".
        var description = EntitlementType.GetEntitlements()
            .FirstOrDefault(a => a.Id == acc.EntitlementTypeId)?.Description;

        return new(acc.EmployeeId, acc.ContractorId, acc.EntitlementTypeId, description!, acc.Quantity);
    }
}
