/*
 * Same members as PickTrayDetectedObject: one classified, scored box per tray.
 */
namespace selvalia.PickTrays;

public record PickTrayQcResult(long Id, long PickTrayQcId, string Classification, float Confidence, float XCenter, float YCenter, float Width, float Height);
