/*
 * Paginator that prints several labels side by side on each page, numberOfColumns per page, with a
 * fixed gap between neighbours. The constructor turns the millimetre label size and gap into WPF
 * units and derives the page size. GetPage selects the labels for a page, transforms each through
 * the base class's PerformTransform with the outer and inner options, places them in a single-row
 * grid with gap columns between them, lays the grid out, and wraps it in a DocumentPage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;

namespace Yummy.WpfShell.Print
{
    public class MultiMinimalistPaginator : MinimalistPaginator
    {
        private int numberOfColumns;
        private double gapWidth;
        private int captionFontSize;
        private Size unitSize;

        public MultiMinimalistPaginator(IList<UserControl> labels, PrintOptionsOuterContainer optionsOuter,
            PrintOptionsInner optionsInner, int numberOfColumns, double
            columnGap
            )
             : base(labels, optionsOuter,
                      optionsInner)
        {
            unitSize = new Size(WpfUnits.MmToDots(optionsOuter.Width), WpfUnits.MmToDots(optionsOuter.Height));
            this.gapWidth = WpfUnits.MmToDots(columnGap);
            this.numberOfColumns = numberOfColumns;
            // Page width is n labels plus n−1 gaps. Example: 3 columns of 50 mm with a 2 mm gap
            // give 3×188.98 + 2×7.56 ≈ 582.05 units wide, and the page is one label tall.
            PageSize = new Size(this.unitSize.Width * numberOfColumns + gapWidth * (numberOfColumns - 1), this.unitSize.Height);
        }

        public override int PageCount
        {
            get
            {
                // Ceiling division, e.g. 7 labels in 3 columns give 3 pages. numberOfColumns must
                // be at least 1, or this divides by zero.
                if (this.labels.Count % numberOfColumns != 0)
                {
                    return this.labels.Count / numberOfColumns + 1;
                }
                return this.labels.Count / numberOfColumns;
            }
        }

        public override bool IsPageCountValid => base.IsPageCountValid;

        public override DocumentPage GetPage(int pageNumber)
        {

            int startingLabelIndex = pageNumber * numberOfColumns;

            // A page whose first label index is past the end returns DocumentPage.Missing; with 7
            // labels and 3 columns, page 3 starts at index 9 and is missing.
            if (pageNumber < 0 || startingLabelIndex + 1 > this.labels.Count)
            {
                return DocumentPage.Missing;
            }

            // Create a simple container holding the labels of this page

            var bigLabel = new UserControl();
            var grid = new Grid();

            var row = new RowDefinition();
            row.Height = GridLength.Auto;
            grid.RowDefinitions.Add(row);

            // Takes the labels at indices [start, start+n). The last page may hold fewer, e.g.
            // only index 6 on page 2 of the example above.
            var gridLabels =
            labels.Where((f, i) => i >= startingLabelIndex && i < startingLabelIndex + numberOfColumns).ToArray();

            var columnIndex = 0;

            for (int i = 0; i < gridLabels.Length; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(this.unitSize.Width) });
                var gridLabel = PerformTransform(gridLabels[i], optionsOuter, optionsInner);
                Grid.SetColumn(gridLabel, columnIndex);
                grid.Children.Add(gridLabel);
                columnIndex++;

                // Gap columns go only between labels: with 3 labels the grid columns are label,
                // gap, label, gap, label at indices 0–4.
                if (i != gridLabels.Length - 1)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(this.gapWidth) });
                    var gapGrid = new Viewbox();
                    gapGrid.Width = this.gapWidth;
                    Grid.SetColumn(gapGrid, columnIndex);
                    grid.Children.Add(gapGrid);
                    columnIndex++;
                }
            }
            bigLabel.Content = grid;
            // The grid keeps the full page width even when the last page has fewer labels, so
            // those labels sit at the left with empty space on the right.
            grid.Width = PageSize.Width;
            grid.Height = PageSize.Height;
            bigLabel.Height = PageSize.Height;
            bigLabel.Width = PageSize.Width;
            bigLabel.VerticalAlignment = VerticalAlignment.Center;
            bigLabel.HorizontalAlignment = HorizontalAlignment.Center;

            this.containerVisual = bigLabel;

            // Make the page size completely known
            this.containerVisual.Measure(this.pageSize);
            this.containerVisual.Arrange(new Rect(new Point(), this.pageSize));
            // Measure and Arrange give the off-screen visual a real layout before it is handed to
            // the DocumentPage; without them it would render with no size.
            this.containerVisual.UpdateLayout();

            // Imageable area and bleed area both cover the whole page, so no margin is reserved.
            Rect imageableArea = new Rect(new Point(0, 0),
                    pageSize);

            Rect bleedArea = new Rect(new Point(0, 0),
                    pageSize);

            // Create the interface object
            return new DocumentPage(
                this.containerVisual,
                this.pageSize,
                imageableArea, bleedArea);
        }

    }
}
