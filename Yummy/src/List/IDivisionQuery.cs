namespace Yummy.List;

/// <summary>
/// The farm's divisions, keyed by code.
/// </summary>
public interface IDivisionQuery : IBasicQuery<Division, string>
{
}
