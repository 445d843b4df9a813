/*
 * Supplies the employee photo route to the shared image web query base class.
 */
using Yummy.Types;
using Yummy.Employees;

namespace GalviVan.Employees;

public class EmployeePhotoWebQuery(YummyWebApiClient webapi) : ImageClientWebQuery(webapi), IEmployeePhotoQuery
{
    protected override string getImagePath(int imageId, ImageSize size)
    {
        // The bool renders as "True" or "False" in the route, marking thumbnail requests.
        return $"/employee/{imageId}/photo/{(size == ImageSize.Thumbnail ? true : false)}";
    }

}
