/*
 * Concrete local query for field rows keyed by field year and number, with all behaviour coming
 * from the base class.
 */
using GalviVan.DataStore;
using Yummy.Agronomy;
namespace GalviVan.Agronomy;

public class FieldRowLocalQuery : SimpleLocalQuery<FieldRow, (int FieldYear, int FieldNumber)>
{
    public FieldRowLocalQuery(IBasicDatastore<FieldRow> datastore, IMemoryStore<FieldRow, (int FieldYear, int FieldNumber)> memstore) : base(datastore, memstore)
    {
    }
}
