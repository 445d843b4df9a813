/*
 * Names a unit and payable variant within a division and activity, with no location or rate.
 */
namespace Yummy.Performance;

public record UnitRecord(
    string DivisionCode,
    string DivisionName,
    int ActivityId,
    string ActivityName,
    string UnitName,
    string PayableVariantName);
