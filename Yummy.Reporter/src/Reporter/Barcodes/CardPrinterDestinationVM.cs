/*
 * Barcode destination whose display name, "Card / Label", marks it as covering both card and label
 * output.
 */
using System.Collections.Generic;
using Yummy.Hardware;

namespace Yummy.Reporter.Barcodes
{
    public class CardPrinterDestinationVM : IBarcodeDestination
    {
        public string Name => "Card / Label";

        public void Print(IEnumerable<Scancode> scancodes)
        {
            
        }
    }
}
