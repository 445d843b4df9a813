/*
 * Converts lengths between millimetres and WPF device-independent units (96 per inch) for single
 * values, Size and Thickness. It also parses thickness strings. MultiMinimalistPaginator uses
 * MmToDots to size its labels and gaps.
 */
using System;
using System.Globalization;
using System.Windows;

namespace Yummy.WpfShell.Print
{
    public class WpfUnits
    {
        private const double mmPerInch = 25.4;  // 1 inch in millimeters
        private const double wpfDpi = 96.0;     // WPF logical DPI (device-independent pixels)

        public static double DotsToMm(double dots)
        {
            // Example: 96 units give 25.4 mm.
            return (dots * mmPerInch) / wpfDpi;
        }

        public static double MmToDots(double mm)
        {
            // Example: 10 mm give 10×96/25.4 ≈ 37.795 units, and 25.4 mm give exactly 96.
            return (mm * wpfDpi) / mmPerInch;
        }

        public static Size MmToDots(Size mm)
        {
            // Width and height are converted separately with the scalar formula.
            return new Size(MmToDots(mm.Width), MmToDots(mm.Height));
        }
        public static Size DotsToMm(Size dots)
        {
            return new Size(DotsToMm(dots.Width), DotsToMm(dots.Height));
        }

        public static Thickness MmToDots(Thickness mm)
        {
            // Each side is converted on its own, so uneven thicknesses keep their proportions.
            return new Thickness(
                MmToDots(mm.Left),
                MmToDots(mm.Top),
                MmToDots(mm.Right),
                MmToDots(mm.Bottom));
        }

        public static Thickness DotsToMm(Thickness dots)
        {
            return new Thickness(
                DotsToMm(dots.Left),
                DotsToMm(dots.Top),
                 DotsToMm(dots.Right),
                DotsToMm(dots.Bottom));
        }

        public static Thickness ParseThicknessConverter1(string input)
        {
            // Uses WPF's own ThicknessConverter, so it accepts the same text as XAML. Unlike
            // ParseThickness, it does not fall back to zero on bad input.
            return (Thickness)new ThicknessConverter().ConvertFromString(input);
        }

        public static Thickness ParseThickness(string input)
        {
            // Default to zero thickness
            double left = 0, top = 0, right = 0, bottom = 0;

            // Splits on spaces and commas, ignoring empty pieces, so "1, 2" and "1 2" both give
            // two parts. A null input gives null parts, and that falls through to zero thickness.
            var parts = input?.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);

            // The part count follows XAML's rules: 1 value for all sides, 2 for horizontal then
            // vertical, 4 for left, top, right, bottom. Any other count, including 0 and 3, gives
            // zero thickness.
            if (parts?.Length == 1)
            {
                // All sides equal
                if (!double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double all)) all = 0;
                left = top = right = bottom = all;
            }
            else if (parts?.Length == 2)
            {
                // Horizontal and Vertical
                if (!double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double horizontal)) horizontal = 0;
                // Invariant culture means the decimal point is always '.'. Since ',' is also a
                // separator, "1,5" is read as two values: 1 left and right, 5 top and bottom.
                if (!double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double vertical)) vertical = 0;
                left = right = horizontal;
                top = bottom = vertical;
            }
            else if (parts?.Length == 4)
            {
                // Each side falls back to 0 on its own, so "4 x 4 4" gives 4, 0, 4, 4.
                if (!double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out left)) left = 0;
                if (!double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out top)) top = 0;
                if (!double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out right)) right = 0;
                if (!double.TryParse(parts[3], NumberStyles.Float, CultureInfo.InvariantCulture, out bottom)) bottom = 0;
            }

            return new Thickness(left, top, right, bottom);
        }

    }
}
