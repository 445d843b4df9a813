/*
 * Declares an async load of a FreshMapping for one Yummy organisation code.
 */
using System.Threading.Tasks;

namespace Yummy.Central;

public interface IFreshMapper
{

    Task<FreshMapping> LoadMappings(string yummyOrgCode);

}
