/*
 * Read-only settings for the box each label is printed in: size, offset, how content is aligned
 * inside it, and padding. MultiMinimalistPaginator converts Width and Height with MmToDots, which
 * treats them as millimetres.
 */
using System.Windows;

namespace Yummy.WpfShell.Print
{
    public class PrintOptionsOuterContainer
    {
        double offsetX;
        double offsetY;
        double width;
        double height;
        HorizontalAlignment horizontalContentAlignment;
        VerticalAlignment verticalContentAlignment;
        Thickness padding;

        /// <summary>
        /// The order of the parameters differs from the order of the fields: size first, then
        /// offsets, then alignment and padding.
        /// </summary>
        public PrintOptionsOuterContainer(double width, double height, double offsetX, double offsetY, HorizontalAlignment horizontalContentAlignment,
            VerticalAlignment verticalContentAlignment, Thickness padding
            )
        {
            this.width = width;
            this.height = height;
            this.offsetX = offsetX;
            this.offsetY = offsetY;

            this.horizontalContentAlignment = horizontalContentAlignment;
            this.verticalContentAlignment = verticalContentAlignment;
            this.padding = padding;
        }

        public double Width => width;
        public double Height => height;

        public double OffsetX => offsetX;
        public double OffsetY => offsetY;

        public HorizontalAlignment HorizontalContentAlignment => horizontalContentAlignment;
        public VerticalAlignment VerticalContentAlignment => verticalContentAlignment;

        public Thickness Padding => padding;
    }
}
