/*
 * Contract for a named output that receives a sequence of scancodes to print.
 */
using System.Collections.Generic;
using Yummy.Hardware;

namespace Yummy.Reporter.Barcodes
{
    public interface IBarcodeDestination
    {
        string Name { get; }

        void Print(IEnumerable<Scancode> scancodes);
    }
}
