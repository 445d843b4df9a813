/*
 * View model that pairs a set of barcode sources with a set of destinations; both are held in
 * private get-only properties.
 */
using System.Collections.Generic;
using Yummy.Hardware;

namespace Yummy.Reporter.Barcodes
{
    public class UniversalBarcodePrinterVM
    {
        IEnumerable<IBarcodeSource> Sources { get; }

        IEnumerable<IBarcodeDestination> Destinations { get; }

        public UniversalBarcodePrinterVM()
        {
        }
    }
}
