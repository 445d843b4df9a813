/*
 * Names a barcode destination for A4 printing through the shared destination interface, so it can
 * be chosen by its display name.
 */
using System.Collections.Generic;
using Yummy.Hardware;

namespace Yummy.Reporter.Barcodes
{
    public class A4PrinterDestinationVM : IBarcodeDestination
    {
        public string Name => "A4 Printer";

        public void Print(IEnumerable<Scancode> scancodes)
        {
        }
    }
}
