/*
 * Declares async fetches of an employee's face and photo as byte arrays.
 */
using System.Threading.Tasks;
using Yummy.Types;

namespace Yummy.Employees;

public interface IEmployeeImageQuery
{
    Task<ResultMessage<byte[]>> GetFace(int id);

    Task<ResultMessage<byte[]>> GetPhoto(int id);
}
