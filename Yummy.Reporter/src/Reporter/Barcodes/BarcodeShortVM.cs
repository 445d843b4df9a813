/*
 * Small view model that pairs a display title with a single scancode; both values can be replaced
 * after construction.
 */
using Yummy.Hardware;

namespace Yummy.Reporter.Barcodes
{
    public class BarcodeShortVM
    {
        public BarcodeShortVM(string title, Scancode scancode)
        {
            Title = title;
            Scancode = scancode;
        }

        public string Title { get; set; }

        public Scancode Scancode { get; set; }
    }
}
