/*
 * Like SessionRate without base fields; SessionId and Rate are non-nullable, and ApprovedAt has no
 * offset.
 */
namespace Yummy.Payroll;

public record SessionRateDto(
    int? Id,
    int SessionId,
    DateTime WorkDate,
    string UnitName,
    decimal Rate,
    int PayBy,
    string ApprovedBy,
    DateTime? ApprovedAt,
    string Notes
);
