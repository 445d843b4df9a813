/*
 * Immutable daily totals for punnet scanning: how many scans and packers were counted, and how
 * many scans had decode errors, an unknown punnet type or were duplicates.
 */
namespace Yummy.Packing.PunnetScanning;

public class DailyScanStats
{
    public DailyScanStats(int scans, int packers, int decodeErrors, int punnetTypeUnknowns, int duplicates)
    {
        Scans = scans;
        Packers = packers;
        DecodeErrors = decodeErrors;
        PunnetTypeUnknowns = punnetTypeUnknowns;
        Duplicates = duplicates;
    }

    public int Scans { get; private set; }

    public int Packers { get; private set; }

    public int DecodeErrors { get; private set; }

    public int PunnetTypeUnknowns { get; private set; }

    public int Duplicates { get; private set; }
}
