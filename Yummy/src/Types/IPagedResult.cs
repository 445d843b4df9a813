/*
 * A page of results of type T, with the page index, page size, total counts and links to the
 * previous and next pages.
 */
using System;

namespace Yummy.Types
{
    public interface IPagedResult<T> : IPagingInfo
    {
        T Result { get; }
    }

    public interface IPagingInfo
    {
        int PageIndex { get; }
        int PageSize { get; }
        int TotalCount { get; }
        int TotalPages { get; }
        Uri PrevPage { get; }
        Uri NextPage { get; }
    }
}
