/*
 * Immutable record for one classified bounding box, linked by PickTrayQcId.
 */
namespace selvalia.PickTrays;

public record PickTrayDetectedObject(long Id, long PickTrayQcId, string Classification, float Confidence, float XCenter, float YCenter, float Width, float Height);
