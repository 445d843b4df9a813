/*
 * Immutable record of one pack-waste weighing, with its container count and weights.
 */
namespace Yummy.Packing;

public record PackWastePerfRecord(
    int PackWasteId,
    int EmployeeId,
    DateTime WeighedAt,
    string StationName,
    int ContainerCount,
    float NetWeight,
    float EmptyWeight);
