/*
 * Immutable record of a work-date rate; its ids, base date, base rate, rate and approval time may
 * be null.
 */
namespace Yummy.Payroll;

public record SessionRate(
	int? SessionRateId,
	int? SessionId,
	DateTime WorkDate,
    DateTime? BaseDate,
    string UnitName,
    decimal? BaseRate,
    decimal? Rate,
    int PayBy,
    string ApprovedBy,
    DateTimeOffset? ApprovedAt,
    string Notes
);
