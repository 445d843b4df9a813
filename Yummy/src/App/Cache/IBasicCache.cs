namespace Yummy.App.Cache;

/// <summary>
/// A cache holding the whole list of one kind of record.
/// </summary>
public interface IBasicCache<T>
{
}
