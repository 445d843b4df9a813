using Yummy.Types;

namespace GalviVan.Employees;

/// <summary>
/// Photo query of the web API.
/// </summary>
public interface IEmployeePhotoQuery
{
}

/// <summary>
/// Base of the web queries that fetch images; subclasses give the route of an image in a size.
/// </summary>
public abstract class ImageClientWebQuery(YummyWebApiClient webapi)
{
    protected readonly YummyWebApiClient webapi = webapi;

    protected abstract string getImagePath(int imageId, ImageSize size);
}
