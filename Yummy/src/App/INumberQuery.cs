namespace Yummy.App;

/// <summary>
/// A query over numbers handed out from a NumberRange (worker tags, batch units, pallets).
/// </summary>
public interface INumberQuery
{
}
