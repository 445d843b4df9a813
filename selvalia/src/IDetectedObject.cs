/*
 * Exposes one detected object: its class label, confidence score, and box as centre plus size.
 */
namespace selvalia;

public interface IDetectedObject
{
    string Classification { get; }
    float  Confidence     { get; }
    float  XCenter        { get; }
    float  YCenter        { get; }
    float  Width          { get; }
    float  Height         { get; }
}
