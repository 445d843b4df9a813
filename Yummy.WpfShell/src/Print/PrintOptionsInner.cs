/*
 * Read-only set of settings (an optional width and height and a rotation) that
 * MultiMinimalistPaginator passes with the outer options to the base class's PerformTransform for
 * each label.
 */
namespace Yummy.WpfShell.Print
{
    public class PrintOptionsInner
    {
        double rotation;
        double? width;
        double? height;

        /// <summary>
        /// Width and height are nullable, so a caller can leave either one unset; rotation always
        /// has a value.
        /// </summary>
        public PrintOptionsInner(double? width, double? height, double rotation)
        {
            this.width = width;
            this.height = height;
            this.rotation = rotation;
        }

        public double? Width => width;
        public double? Height => height;
        public double Rotation => rotation;
    }
}
