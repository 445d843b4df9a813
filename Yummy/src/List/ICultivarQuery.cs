namespace Yummy.List;

/// <summary>
/// The farm's cultivars, keyed by id.
/// </summary>
public interface ICultivarQuery : IBasicQuery<Cultivar, Guid>
{
}
