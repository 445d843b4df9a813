namespace Yummy.Agronomy;

/// <summary>
/// Picked weight per field and day of a season.
/// </summary>
public interface IProductionQuery
{
    Task<IEnumerable<FieldProductionDay>> GetFieldProductionAsync(YummySeason season);
}
