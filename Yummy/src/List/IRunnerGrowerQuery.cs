/*
 * Declares an async fetch that returns runner growers as a List.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Yummy.List;

public interface IRunnerGrowerQuery
{
    Task<List<RunnerGrower>> GetAllAsync();
}
