/*
 * Contract for a named provider that yields a sequence of scancodes on request.
 */
using System.Collections.Generic;
using Yummy.Hardware;

namespace Yummy.Reporter.Barcodes
{
    public interface IBarcodeSource
    {
        string Name { get; }

        IEnumerable<Scancode> GetBarcodes();
    }
}
