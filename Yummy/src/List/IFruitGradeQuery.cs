/*
 * Declares an async fetch that returns the list of FruitGrade records.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Yummy.List;

public interface IFruitGradeQuery
{
    Task<IEnumerable<FruitGrade>> GetAllAsync();
}
