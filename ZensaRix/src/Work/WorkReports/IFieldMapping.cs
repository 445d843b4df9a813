/*
 * Pairs a read-only field name with a mapping string that can be set.
 */
using Yummy;

namespace ZensaRix.Work.WorkReports;

public interface IFieldMapping
{
    string Field { get; }

    string Mapping
    {
        get; set;
    }
}
