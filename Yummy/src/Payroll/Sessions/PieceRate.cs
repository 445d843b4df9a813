/*
 * Holds one piecework pay line for a work date: the division, location and activity worked, the
 * payable quantity and unit, and its approval details.
 */
using Yummy.Payroll;
using Yummy.Payroll.Sessions;

namespace Yummy.Payroll.Sessions;

/// <summary>
/// Rate and ApprovedAt are nullable, so a line may carry no rate or approval time.
/// </summary>
public record PieceRate(
    int Id,
    DateTime WorkDate,
    string DivisionCode,
    string DivisionName,
    int LocationId,
    string LocationName,
    int ActivityId,
    string ActivityName,
    string SessionTitle,
    string UnitName,
    decimal PayableQuantity,
    decimal? Rate,
    int PayBy,
    string PayableVariantName,
    string ApprovedBy,
    DateTime? ApprovedAt,
    string Notes
);
