/*
 * Barcode destination that identifies itself as "PDF" through the shared destination interface and
 * its Name property.
 */
using System.Collections.Generic;
using Yummy.Hardware;

namespace Yummy.Reporter.Barcodes
{
    public class PDFBarcodeDestinationVM : IBarcodeDestination
    {
        public string Name => "PDF";

        public void Print(IEnumerable<Scancode> scancodes)
        {
        }
    }
}
