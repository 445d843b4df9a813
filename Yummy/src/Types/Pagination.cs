/*
 * Paging metadata paired with one page of results. PagedResult sets every value once in its
 * constructor and exposes both a zero-based index and a one-based page number.
 */
using System;

namespace Yummy.Types
{
  public interface IPagingInfo
  {
    int PageIndex { get; }
    int PageNumber { get; }
    int PageSize { get; }
    int TotalCount { get; }
    int TotalPages { get; }
    Uri PrevPage { get; }
    Uri NextPage { get; }
  }

  public interface IPagedResult<T> : IPagingInfo
  {
    T Result { get; }
  }

  public class PagedResult<T> : IPagedResult<T>
  {
    public PagedResult( int pageIndex, int pageSize, int totalCount, Uri prevPage, Uri nextPage, T result )
    {
      PageIndex = pageIndex;
      PageSize = pageSize;
      TotalCount = totalCount;
      // This is ceiling division done with integers. For example, 25 items with pageSize 10 gives
      // (24/10)+1 = 3 pages. A totalCount of 0 gives (-1/10)+1 = 1, because integer division
      // truncates toward zero. A pageSize of 0 throws DivideByZeroException.
      TotalPages = ((totalCount - 1) / pageSize) + 1;
      PrevPage = prevPage;
      NextPage = nextPage;
      Result = result;
    }

    // For indexed paging, the first index is 0.
    public int PageIndex { get; private set; }

    // For numbered paging, the first number is 1.
    public int PageNumber => PageIndex + 1;

    public int PageSize { get; private set; }
    public int TotalCount { get; private set; }
    public int TotalPages { get; private set; }
    public System.Uri PrevPage { get; private set; }
    public System.Uri NextPage { get; private set; }
    public T Result { get; private set; }
  }
}
