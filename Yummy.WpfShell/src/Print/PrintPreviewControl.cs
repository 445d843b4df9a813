/*
 * Preview surface that shows one UserControl page centred in the control and scaled uniformly. The
 * page sits in a bordered Viewbox sized to fit 90% of the control while keeping the page's aspect
 * ratio. A translucent black mask covers everything outside the page. Setting PreviewContent
 * records the page's size and aspect ratio and calls Redraw. Redraw also runs at construction and
 * on every OnRender, and it recomputes the page rectangle and mask from ActualWidth and
 * ActualHeight, so the layout follows resizes.
 */
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Yummy.WpfShell.Print
{
    public class PrintPreviewControl : UserControl
    {
        /// <summary>
        /// Dependency property so PreviewContent can be set through a binding; each change goes
        /// through OnContentChanged.
        /// </summary>
        public static readonly DependencyProperty PreviewContentProperty =
        DependencyProperty.Register("PreviewContent", typeof(UserControl), typeof(PrintPreviewControl),
     new FrameworkPropertyMetadata(null, OnContentChanged));

        public UserControl PreviewContent
        {
            get => (UserControl)GetValue(PreviewContentProperty);
            set => SetValue(PreviewContentProperty, value);
        }


        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (PrintPreviewControl)d;


            if (control.PreviewContent is not null)
            {
                // Aspect ratio comes from the content's explicit Width and Height, so the
                // previewed control needs both set for the rectangle maths to work.
                control.contentSize = new Size(control.PreviewContent.Width, control.PreviewContent.Height);
                control.aspectRatio = control.PreviewContent.Width / control.PreviewContent.Height;
                control.cChanges++;
            }
            else  {
                // With no content, a square page area is used.
                control.aspectRatio = 1;
 
            }
            control.Redraw();
        }

        //
        // Visual helpers
        //

        int renders;
        int cChanges;

        /// <summary>
        /// Percentage of the control's width and height left around the page; 10 means the page
        /// fits within 90% of each.
        /// </summary>
        double outerCanvasPercent = 10;
        Canvas rootCanvas;   // the canvas children  or containermust resize as controlsize changes
        Border contentBorder;   // as Rect
        Viewbox contentBox; // stretch preserving aspect ratio
        Border outerMask; // darkened area around the content area
        double aspectRatio = 1;
        Size contentSize = new Size(0, 0);

        public PrintPreviewControl()
        {



            this.Background = new SolidColorBrush(Colors.White);

            rootCanvas = new Canvas()
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
            };

            contentBorder = new Border()
            {
                BorderThickness = new Thickness(1),
                BorderBrush = new SolidColorBrush(Colors.Black),
                Margin = new Thickness(0),
                Background = new SolidColorBrush(Colors.White),
                CornerRadius = new CornerRadius(3),

            };

            contentBox = new Viewbox()
            {
                Stretch = Stretch.Uniform,
            };

            contentBorder.Child = contentBox;
            outerMask = new Border { Background = new SolidColorBrush(Colors.Black) };

            rootCanvas.Children.Add(contentBorder);
            // The mask is added after the content border so it is drawn on top. Its hole over the
            // page rectangle keeps the page visible.
            rootCanvas.Children.Add(outerMask);

       

            this.Content = rootCanvas;
            Redraw();
        }

        /// <summary>
        /// Redraws on every render pass because the page rectangle and mask depend on ActualWidth
        /// and ActualHeight, which are only known after layout.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            renders++;
            base.OnRender(drawingContext);
            Redraw();
        }

        private void Redraw()
        {

            updateOuterMask();

            var contentRect = getContentRect();
            var previewContentSize = contentSize;

            Canvas.SetLeft(contentBorder, contentRect.Left);
            Canvas.SetTop(contentBorder, contentRect.Top);
            contentBorder.Width = contentRect.Width;
            contentBorder.Height = contentRect.Height;
            // A UIElement can have only one parent, so content still held by another Viewbox is
            // detached before it is placed in this one.
            if (PreviewContent is not null && contentBox.Child != PreviewContent)
            {
                var parent = (Viewbox)PreviewContent.Parent;
                if (parent is not null)
                {
                    parent.Child = null;
                }
                contentBox.Child = PreviewContent;
            }
            else if (PreviewContent is null) {
                // Placeholder text is shown when there is no content.
                contentBox.Child = new TextBlock() { Text = "content" };
            }
            this.UpdateLayout();
        }

        private Rect getContentRect()
        {


            // Example: a 500×400 control leaves a 450×360 area with a ratio of 1.25. An A4
            // portrait page (ratio ≈0.707) is narrower, so it takes the full 360 height and is
            // about 254.5 wide.
            double containerWidth = ActualWidth * (100 - outerCanvasPercent) / 100.0;
            double containerHeight = ActualHeight * (100 - outerCanvasPercent) / 100.0;
            double containerAspectRatio = containerWidth / containerHeight;
            double contentWidth;
            double contentHeight;

            // Content narrower than the area fills the height; otherwise it fills the width. This
            // keeps the content's ratio.
            if (aspectRatio < containerAspectRatio)
            {
                contentHeight = containerHeight;
                contentWidth = contentHeight * aspectRatio;
            }
            else
            {
                contentWidth = containerWidth;
                contentHeight = contentWidth / aspectRatio;
            }

            // Center it
            double left = (ActualWidth - contentWidth) / 2;
            // Centring uses the full control size. In the example this gives left ≈122.75 and top
            // 20.
            double top = (ActualHeight - contentHeight) / 2;

            return new Rect(new Point(left, top), new Size(contentWidth, contentHeight));
        }

        void updateOuterMask()
        {
            var contentRect = getContentRect();
            var drawing = new GeometryDrawing();
            drawing.Brush = new SolidColorBrush(Color.FromArgb(130, 0, 0, 0));

            // XOR of the whole control and the page rectangle (with 3-unit rounded corners,
            // matching the border's CornerRadius) leaves only the frame around the page. Used as
            // an opacity mask, it darkens that frame with alpha 130 of 255.
            var geom = new CombinedGeometry(GeometryCombineMode.Xor,
                        new RectangleGeometry(new Rect(0, 0, this.ActualWidth, this.ActualHeight)),
      new RectangleGeometry(contentRect, 3, 3));

            drawing.Geometry = geom;

            // The mask geometry spans the full control, so the DrawingBrush lines up with the mask
            // border, which is sized to the control below.
            outerMask.OpacityMask = new DrawingBrush(drawing);

            Canvas.SetLeft(outerMask, 0);
            Canvas.SetTop(outerMask, 0);
            outerMask.Width = this.ActualWidth;
            outerMask.Height = this.ActualHeight;
        }
    }
}
