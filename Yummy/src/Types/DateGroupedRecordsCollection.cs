/*
 * An observable collection of records tagged with the date they belong to; Records returns the
 * collection itself so either can be bound to.
 */
using System.Collections.ObjectModel;

namespace Yummy.Types;

public class DateGroupedRecordsCollection<T> : ObservableCollection<T>, IDateGroupedRecordsCollection
{
  public DateGroupedRecordsCollection(DateTime belongsToDate, IEnumerable<T> collection) : base(collection)
  {
    BelongsToDate = belongsToDate;
  }

  public DateTime BelongsToDate { get; private set; }
  public ObservableCollection<T> Records => this;
}
