using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Yummy.Work
{
    /// <summary>
    /// Transforms <see cref="WorkDetails"/> into a list of some model
    /// <br/>
    /// NOTE:<br/>
    /// If the mapping has no other modification other than the Name then
    /// mapping sorts by date(start)
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IWorkMapping<T>
    {
        /// <summary>
        /// Name identifies the mapping. Map turns WorkDetails into the target type.
        /// </summary>
        string Name { get; }
        IEnumerable<T> Map(IEnumerable<WorkDetails> work);
    }
}
