/*
 * Barcode destination identified by the name "Label Printer", which sits alongside the separate
 * "Card / Label" destination.
 */
using System.Collections.Generic;
using Yummy.Hardware;

namespace Yummy.Reporter.Barcodes
{
    public class LabelPrinterDestinationVM : IBarcodeDestination
    {
        public string Name => "Label Printer";

        public void Print(IEnumerable<Scancode> scancodes)
        {
        }
    }
}
