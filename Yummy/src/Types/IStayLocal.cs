namespace Yummy.Types;

/// <summary>
/// Marks an event that is never stored in the event store nor uploaded.
/// </summary>
public interface IStayLocal
{
}
