using System;
using System.Globalization;
using System.Windows;

namespace ZensaRix.Utils
{
    public class WpfUnits
    {
        private const double mmPerInch = 25.4;
        private const double wpfDpi = 96.0; // WPF standard DPI

        // Convert from DIPs (WPF units) to millimeters
        public static double DotsToMm(double dots)
        {
            // WPF device-independent units are 1/96 inch, so 96 units map to 25.4 mm; for example,
            // 10 units come to about 2.65 mm.
            return dots * mmPerInch / wpfDpi;
        }

        // Convert from millimeters to DIPs (WPF units)
        public static double MmToDots(double mm)
        {
            // This is the inverse of DotsToMm; for example, 10 mm comes to about 37.8 units.
            return mm * wpfDpi / mmPerInch;
        }

        // Convert Size from mm to DIPs
        public static Size MmToDots(Size mm)
        {
            return new Size(MmToDots(mm.Width), MmToDots(mm.Height));
        }

        // Convert Size from DIPs to mm
        public static Size DotsToMm(Size dots)
        {
            return new Size(DotsToMm(dots.Width), DotsToMm(dots.Height));
        }

        // Convert Thickness from mm to DIPs
        public static Thickness MmToDots(Thickness mm)
        {
            return new Thickness(
                MmToDots(mm.Left),
                MmToDots(mm.Top),
                MmToDots(mm.Right),
                MmToDots(mm.Bottom));
        }

        // Convert Thickness from DIPs to mm
        public static Thickness DotsToMm(Thickness dots)
        {
            return new Thickness(
                DotsToMm(dots.Left),
                DotsToMm(dots.Top),
                DotsToMm(dots.Right),
                DotsToMm(dots.Bottom));
        }
        // Parse Thickness from a string in mm
        public static Thickness ParseThicknessConverter1(string input)
        {
            // Use WPF's ThicknessConverter to parse the input string
            var converter = new ThicknessConverter();
            // ThicknessConverter throws on malformed text, unlike ParseThickness, which falls back
            // to zeros.
            Thickness thickness = (Thickness)converter.ConvertFromString(input)!;
            return thickness;
        }
        // Parse Thickness from a string in mm
        public static Thickness ParseThickness(string input)
        {
            // This parses with the invariant culture, so a point is the decimal separator and a
            // comma is split as a delimiter: "1,5" reads as two values.
            double left, top, right, bottom;
            
            // Split the input string by commas or spaces
            var values = input.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);

            // The value order follows WPF's Thickness text (left, top, right, bottom), but an
            // unparsable number becomes 0 instead of throwing.
            if (values.Length == 1)
            {
                // If only one value, use it for all sides
                if (!double.TryParse(values[0], NumberStyles.Float, CultureInfo.InvariantCulture, out left))
                    left = 0;
                top = right = bottom = left;
            }
            else if (values.Length == 2)
            {
                // If two values, use for left/right and top/bottom
                if (!double.TryParse(values[0], NumberStyles.Float, CultureInfo.InvariantCulture, out left))
                    left = 0;
                // With two values, the first is horizontal (left and right) and the second is
                // vertical (top and bottom).
                right = left;

                if (!double.TryParse(values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out top))
                    top = 0;
                bottom = top;
            }
            else if (values.Length == 4)
            {
                // If four values, assign them directly
                if (!double.TryParse(values[0], NumberStyles.Float, CultureInfo.InvariantCulture, out left))
                    left = 0;
                if (!double.TryParse(values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out top))
                    top = 0;
                if (!double.TryParse(values[2], NumberStyles.Float, CultureInfo.InvariantCulture, out right))
                    right = 0;
                if (!double.TryParse(values[3], NumberStyles.Float, CultureInfo.InvariantCulture, out bottom))
                    bottom = 0;
            }
            else
            {
                // If invalid, set all to zero
                left = top = right = bottom = 0;
            }

            return new Thickness(left, top, right, bottom);
        }

        public WpfUnits()
        {
        }
    }
}
