/*
 * Work mapping titled "Full detail" whose Map turns WorkDetails into sequences of nested object
 * lists.
 */
using System.Collections.Generic;

namespace Yummy.Work;

public class FullDetailWorkMapping : IWorkMapping<List<List<object>>>
{
    public string Name { get { return "Full detail"; } }

    public IEnumerable<List<List<object>>> Map(IEnumerable<WorkDetails> work)
    {
        return null;
    }
}
