namespace Yummy.Agronomy;

/// <summary>
/// A picked weight with the rubbish in it.
/// </summary>
public interface IProductionData
{
    decimal Weight { get; }
    decimal RubbishWeight { get; }
}
