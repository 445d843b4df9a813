/*
 * Fetches the packed punnet records for one given day.
 */
namespace selvalia.Punnets;

public interface IPunnetQuery
{
    Task<IEnumerable<PunnetPackedRecord>> GetPacked(DateTime day);
}
