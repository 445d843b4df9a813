/*
 * View model that holds a title, a caption and one scancode, all set by the constructor in that
 * order and settable afterwards; the caption can be any string.
 */
using Yummy.Hardware;

namespace Yummy.Reporter.Barcodes
{
    public class BarcodeTitleCaptionVM
    {
        public BarcodeTitleCaptionVM(string title, string caption , Scancode scancode)
        {
            Title = title;
            Caption = caption;
            Scancode = scancode;
        }

        public string Title { get; set; }

        public string Caption { get; set; }

        public Scancode Scancode { get; set; }
    }
}
