/*
 * Immutable positional record pairing a division, location, activity, unit and payable variant
 * with a pay rate that may be null.
 */
namespace Yummy.Performance;

public record FullPayRateRecord(
    string DivisionCode,
    string DivisionName,
    int LocationId,
    string LocationName,
    int ActivityId,
    string ActivityName,
    string UnitName,
    string PayableVariantName,
    decimal? Rate);
