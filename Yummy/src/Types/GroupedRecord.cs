/*
 * An observable collection of records with the key they were grouped by; Records returns the
 * collection itself.
 */
using System.Collections.ObjectModel;

namespace Yummy.Types;

public class GroupedRecord<T, GK> : ObservableCollection<T>
{
  public GroupedRecord(GK groupKey, IEnumerable<T> collection) : base(collection)
  {
    GroupKey = groupKey;
  }

  public GK GroupKey { get; private set; }
  public ObservableCollection<T> Records => this;
}
