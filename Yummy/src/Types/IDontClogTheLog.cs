namespace Yummy.Types;

/// <summary>
/// Marks a high-volume message that is kept out of the log.
/// </summary>
public interface IDontClogTheLog
{
}
