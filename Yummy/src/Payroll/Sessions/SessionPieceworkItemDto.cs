/*
 * Flat per-task piecework rows are folded into one record per session, carrying the session's
 * header fields, its tasks sorted by unit name, total hours and an effective hourly rate derived
 * from quantity times rate over hours.
 */
using Yummy.Types;

namespace Yummy.Payroll.Sessions;

public record SessionPieceworkRecord(
    DateTime WorkDate,
    string DivisionCode,
    string DivisionName,
    int LocationId,
    string LocationName,
    int ActivityId,
    string ActivityName,
    int SessionId,
    string SessionTitle,
    SessionPieceworkTask[] Tasks,
    decimal HoursWorked,
    decimal HourlyRate)
{
    /// <summary>
    /// Header fields come from each group's first row, and sessions are ordered by that row's
    /// WorkDate; for 10 units at 1.5 over 2 hours plus 4 at 2.5 over 1 hour, the rate is 25 / 3 =
    /// 8.33, and zero total hours yields 0.
    /// </summary>
    public static IEnumerable<SessionPieceworkRecord> From(IEnumerable<SessionPieceworkItemDto> dtos) =>
        dtos
            .GroupBy(d => d.SessionId)
            .OrderBy(g => g.First().WorkDate)
            .Select(g => new SessionPieceworkRecord(
                g.First().WorkDate,
                g.First().DivisionCode,
                g.First().DivisionName,
                g.First().LocationId,
                g.First().LocationName,
                g.First().ActivityId,
                g.First().ActivityName,
                g.First().SessionId,
                g.First().SessionTitle,
                [.. g.Select(a => new SessionPieceworkTask(
                    a.UnitName,
                    DecimalFix.Normalize(a.Quantity),
                    a.Rate,
                    a.UnitMeasure))
                   .OrderBy(a => a.UnitName)],
                g.Sum(a => a.HoursWorked),
                g.Sum(a => a.HoursWorked) != 0
                    ? Math.Round(g.Sum(a => a.Quantity * a.Rate) / g.Sum(a => a.HoursWorked), 2)
                    : 0))
            .ToList();
}

/// <summary>
/// Task quantities pass through DecimalFix.Normalize, while the rate calculation uses raw
/// quantities.
/// </summary>
public record SessionPieceworkTask(
    string UnitName,
    decimal Quantity,
    decimal Rate,
    string UnitMeasure);

/// <summary>
/// Each row's HoursWorked is summed into its session's total.
/// </summary>
public record SessionPieceworkItemDto(
    DateTime WorkDate,
    string DivisionCode,
    string DivisionName,
    int LocationId,
    string LocationName,
    int ActivityId,
    string ActivityName,
    int SessionId,
    string SessionTitle,
    string UnitName,
    decimal Quantity,
    decimal Rate,
    string UnitMeasure,
    decimal HoursWorked);
