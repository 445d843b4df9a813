/*
 * Positional records describe one check: its context fields, the time it was checked and the time
 * it was modified, the detections it holds and the class it was assigned.
 */
using System;
using System.Collections.Generic;

namespace selvalia
{
    public record QcCheckDto(
        long QcCheckId,
        string FarmCode,
        DateTimeOffset CheckedAt,
        int? WorkerId,
        string Division,
        string Cultivar,
        string Location,
        string Station,
        DateTimeOffset ModifiedAt,
        IEnumerable<DetectedObject> Detections,
        string ClassAssigned
    );

    /// <summary>
    /// Each detection holds a classification with its confidence, plus a box given by its center
    /// point, width and height.
    /// </summary>
    public record DetectedObject(
    string Classification,
    float Confidence,
    float XCenter,
    float YCenter,
    float Width,
    float Height
    ) : IDetectedObject;


}
