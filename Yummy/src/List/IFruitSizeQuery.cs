namespace Yummy.List;

/// <summary>
/// The fruit sizes, keyed by code.
/// </summary>
public interface IFruitSizeQuery : IBasicQuery<FruitSize, string>
{
}
