/*
 * Builds PayslipYtd objects from flat payslip header rows by attaching each payslip's child rows.
 * The static overload groups every child collection by PayslipId and converts record types to
 * their domain forms. It then calls the instance overload, which copies the header fields across.
 */
using Yummy.Employees;
using Yummy.Payroll.Sessions;

namespace Yummy.Payroll;

public record PayslipRecord(
    int PayslipId,
    DateTime CreatedAt,
    int EmployeeId,
    int ContractorId,
    int? RecruiterId,
    bool Finalised,
    DateTime PayPeriodStart,
    DateTime PayPeriodEnd,
    DateTime PaymentDate,
    string Notes,
    string SuperFund,
    string SuperMemberNumber,
    string EmployeeName,
    string TaxType,
    string EmploymentBasisCode,
    int ClassificationLevel)
{
    /// <summary>
    /// Header values are passed to PayslipYtd positionally, so swapping two same-typed arguments,
    /// such as PayPeriodStart and PayPeriodEnd, would still compile but assign the wrong values.
    /// </summary>
    public PayslipYtd ToReal(
        IEnumerable<PayslipItem> payslipItems,
        IEnumerable<PayeeItemTotal> itemsYtd,
        IEnumerable<PayeeAccrual> periodAccruals,
        IEnumerable<PayeeAccrual> entitlementTotals,
        IEnumerable<EmployeeAccountBalance> accounts,
        IEnumerable<SessionPieceworkRecord> pieceworkRecords)
        => new(PayslipId, CreatedAt, EmployeeId, ContractorId, RecruiterId, Finalised, PayPeriodStart, PayPeriodEnd, PaymentDate, Notes, SuperFund, SuperMemberNumber, EmployeeName, TaxType, EmploymentBasisCode, ClassificationLevel,
            payslipItems, itemsYtd, periodAccruals, entitlementTotals, accounts, pieceworkRecords);

    public static List<PayslipYtd> ToReal(IEnumerable<PayslipRecord> payslips,
        IEnumerable<PayslipItem> payslipItems,
        IEnumerable<PayeeItemTotalRecord> itemsYtd,
        IEnumerable<PayeeAccrualRecord> periodAccruals,
        IEnumerable<PayeeAccrualRecord> entitlementTotals,
        IEnumerable<EmployeeAccountBalance> accounts,
        IEnumerable<PayslipPieceworkRecordsDto> pieceworks)
    {
        var output = new List<PayslipYtd>();

        // Every child collection is scanned once per payslip, so the work grows with payslips
        // times rows. A payslip with no matching rows gets empty sequences. The Where and Select
        // results are lazy, so they read the input collections each time they are enumerated.
        foreach (var p in payslips)
        {
            // Only the first piecework DTO with this PayslipId is used. If none matches, the
            // sessions argument falls back to an empty collection.
            output.Add(p.ToReal(
                payslipItems.Where(a => a.PayslipId == p.PayslipId),
                itemsYtd.Where(a => a.PayslipId == p.PayslipId).Select(a => new PayeeItemTotal(a.PayslipItemTypeId, a.Quantity, a.Amount, a.HoursWorked)),
                periodAccruals.Where(a => a.PayslipId == p.PayslipId).Select(a => new PayeeAccrual(a.EmployeeId, a.ContractorId, a.EntitlementTypeId, a.Quantity)),
                entitlementTotals.Where(a => a.PayslipId == p.PayslipId).Select(a => new PayeeAccrual(a.EmployeeId, a.ContractorId, a.EntitlementTypeId, a.Quantity)),
                accounts.Where(a => a.PayslipId == p.PayslipId),
                pieceworks.FirstOrDefault(a => a.PayslipId == p.PayslipId)?.ToReal().Sessions ?? []));
        }

        return output;
    }
}
