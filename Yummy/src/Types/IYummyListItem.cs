/*
 * An entry in a list, with its list type, id, description, optional order and optional archived
 * flag.
 */
using System;

namespace Yummy.Types
{
    public interface IYummyListItem
    {
        Type ListType { get; }
        int Id { get; }
        string Description { get; }
        int? Order { get; }
        bool? Archived { get; }
    }
}
