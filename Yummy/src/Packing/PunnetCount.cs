/*
 * Pairs a punnet type id with a count; only the constructor sets either value.
 */
namespace Yummy.Packing
{
    public class PunnetCount
    {
        public PunnetCount(int punnetTypeId, int count)
        {
            PunnetTypeId = punnetTypeId;
            Count = count;
        }

        public int PunnetTypeId { get; private set; }
        public int Count { get; private set; }
    }
}
