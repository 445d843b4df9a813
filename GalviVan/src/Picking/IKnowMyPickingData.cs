namespace GalviVan.Picking;

/// <summary>
/// Marks a view model that checks pickers against the local picking data (see IKnowMyPickingDataExtensions).
/// </summary>
public interface IKnowMyPickingData
{
}
