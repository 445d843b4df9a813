/*
 * Immutable record of one approved per-unit pay rate for a division's session activity.
 */
namespace Yummy.Payroll.Sessions;

public record BaseRate(
    int Id,
    string DivisionCode,
    int? LocationId,
    int ActivityId,
    string SessionTitle,
    string UnitName,
    decimal Rate,
    int PayBy,
    string ApprovedBy,
    DateTime ApprovedAt,
    string? Notes
);
