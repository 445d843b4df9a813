/*
 * Fills WPF ID card templates with one employee's data and prints them on the ID card printer.
 * GetPage looks up named elements in a card control and, for each one it finds, sets transforms,
 * barcodes, text, farm ID labels, photo and logo; a template that lacks an element just has that
 * step skipped, so one method serves every layout. PrintBestFit reads the page size of the
 * printer's queue, picks a card style from the page's shape and hands an EmployeeIdLabelGenerator
 * to RegularPrinter. Print does the same with a style chosen by the caller. GetLogoBitmap and
 * GetRandomImageSource supply the images GetPage places.
 */
using Dorrafen;
using System.Windows.Xps;
using Yummy.Alg;
using Yummy.App;
using GalviVan;
using Yummy.Employees;
using Yummy.Hardware;
using ZensaRix.Printing;
using Yummy.Types;
using Yummy.Worker;
using System;
using System.Collections.Generic;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Serialization;
using System.IO;

namespace ZensaRix.People
{
    public class IdCardTool
    {
        /// <summary>
        /// Printer setting key passed to RegularPrinter by both print methods.
        /// </summary>
        public const string IDCardPrinterKey = "IDCardPrinter";

        /// <summary>
        /// x:Name values of the transforms in the card XAML that GetPage sets from its scale,
        /// rotation and offset arguments.
        /// </summary>
        public const string ScaleTransformXamlElementName = "scaleTransform";
        public const string RotateTransformXamlElementName = "rotateTransform";
        public const string TranslateTransformXamlElementName = "translateTransform";

        /// <summary>
        /// These and farmName are looked up as Run elements, so they are meant for inline text
        /// inside a larger TextBlock.
        /// </summary>
        public const string RecruiterXamlElementName = "recruiter";
        public const string ContractorXamlElementName = "contractor";

        public const string EmployerXamlElementName = "employer";
        public const string FarmNameXamlElementName = "farmName";

        /// <summary>
        /// Numbered pairs for layouts that show the ID, name and barcode twice; both copies get the
        /// same values.
        /// </summary>
        public const string EmployeeId1XamlElementName = "employeeId1";
        public const string EmployeeName1XamlElementName = "employeeName1";
        public const string EmployeeId2XamlElementName = "employeeId2";
        public const string EmployeeName2XamlElementName = "employeeName2";
        public const string BarcodeContent1XamlElementName = "barcodeContent1";
        public const string BarcodeContent2XamlElementName = "barcodeContent2";


        /// <summary>
        /// FarmNameTextBlockName equals FarmNameXamlElementName, so GetPage finds the same element
        /// twice, once cast to Run and once to TextBlock; only the cast that matches the element's
        /// type sets text.
        /// </summary>
        public const string EmployerTextBlockName = "employerName";
        public const string FarmNameTextBlockName = "farmName";
        public const string EmployeeIdTextBlockName = "employeeId";
        public const string EmployeeNameTextBlockName = "employeeName";
        public const string EmployeeShortName = "employeeShortName";
        public const string EmployeeFullName = "employeeFullName";
        public const string BarcodeContentTextBlockName = "barcodeContent";
        public const string PhotoXamlElementName = "mugshot";
        public const string LogoBannerXamlElementName = "logobanner";
        public const string WorkerCodeTextBlockName = "wCode";
        public const string IdPanelName = "idPanel";

        public static byte[] logoBannerBytes;

        /// <summary>
        /// Returns the same card instance it was given, filled in place. Every lookup uses FindName
        /// and an "as" cast, so a missing element or one of a different type is skipped. If any
        /// step throws, the remaining fields keep their previous content and the card is still
        /// returned.
        /// </summary>
        public static UIElement GetPage(EmployeeCardVM vm, UserControl card, double scaleX, double scaleY, double rotation, double offsetX, double offsetY, IBarcode1DEncoder encoder = null)
        {
            // Code 128 B is the default for the linear barcodes; the same encoder also encodes the
            // QR scancode below.
            if (encoder == null)
                encoder = new Code128BEncoder();
            try
            {
                // Only the transforms the template declares are changed; the others keep their
                // XAML values.
                ScaleTransform scaleTransform = card.FindName(ScaleTransformXamlElementName) as ScaleTransform;
                if (scaleTransform != null)
                {
                    scaleTransform.ScaleX = scaleX;
                    scaleTransform.ScaleY = scaleY;
                }

                RotateTransform rotateTransform = card.FindName(RotateTransformXamlElementName) as RotateTransform;
                if (rotateTransform != null)
                    rotateTransform.Angle = rotation;

                TranslateTransform translateTransform = card.FindName(TranslateTransformXamlElementName) as TranslateTransform;
                if (translateTransform != null)
                {
                    translateTransform.X = offsetX;
                    translateTransform.Y = offsetY;
                }

                var barcode1 = card.FindName(BarcodeContent1XamlElementName) as TextBlock;
                if (barcode1 != null)
                {
                    // The "0000" format pads to at least four digits: ID 42 becomes "0042", 12345
                    // stays "12345", and a null EmployeeId becomes "0000".
                    var scancode = new Scancode(BarcodeType.CODE128B, vm.EmployeeId.GetValueOrDefault().ToString("0000"));
                    // Inlines are cleared first so filling the same card again replaces the
                    // barcode rather than appending a second one.
                    barcode1.Inlines.Clear();
                    barcode1.Inlines.Add(encoder.EncodeWithStartAndStop(scancode));
                }
                var barcode2 = card.FindName(BarcodeContent2XamlElementName) as TextBlock;
                if (barcode2 != null)
                {
                    var scancode = new Scancode(BarcodeType.CODE128B, vm.EmployeeId.GetValueOrDefault().ToString("0000"));
                    barcode2.Inlines.Clear();
                    barcode2.Inlines.Add(encoder.EncodeWithStartAndStop(scancode));
                }

                var recruiter = card.FindName(RecruiterXamlElementName) as Run;
                if (recruiter != null)
                    recruiter.Text = vm.RecruiterName;

                var contractor = card.FindName(ContractorXamlElementName) as Run;
                if (contractor != null)
                    contractor.Text = vm.ContractorName;

                var farmNameRun = card.FindName(FarmNameXamlElementName) as Run;
                if (farmNameRun != null)
                    farmNameRun.Text = vm.FarmName;

                var empId1 = card.FindName(EmployeeId1XamlElementName) as TextBlock;
                if (empId1 != null)
                    empId1.Text = vm.IdDisplay;

                var empName1 = card.FindName(EmployeeName1XamlElementName) as TextBlock;
                if (empName1 != null)
                    empName1.Text = vm.DisplayName;

                var empId2 = card.FindName(EmployeeId2XamlElementName) as TextBlock;
                if (empId2 != null)
                    empId2.Text = vm.IdDisplay;

                var empName2 = card.FindName(EmployeeName2XamlElementName) as TextBlock;
                if (empName2 != null)
                    empName2.Text = vm.DisplayName;

                var barcode2a = card.FindName(BarcodeContentTextBlockName) as TextBlock;
                if (barcode2a != null)
                {
                    Scancode scancode;
                    // A worker record gets a QR code of its WorkerCode; without one the Code 128 B
                    // employee ID is used, as for the numbered barcodes.
                    if (vm.WorkerId is not null)
                        scancode = new Scancode(BarcodeType.QRcode, vm.WorkerCode);
                    else
                        scancode = new Scancode(BarcodeType.CODE128B, vm.EmployeeId.GetValueOrDefault().ToString("0000"));
                    barcode2a.Inlines.Clear();
                    barcode2a.Inlines.Add(encoder.EncodeWithStartAndStop(scancode));
                }

                var employer = card.FindName(EmployerTextBlockName) as TextBlock;
                if (employer != null)
                    employer.Text = vm.EmployerName;

                var farmName = card.FindName(FarmNameTextBlockName) as TextBlock;
                if (farmName != null)
                    farmName.Text = vm.FarmName;

                var empId2a = card.FindName(EmployeeIdTextBlockName) as TextBlock;
                if (empId2a != null)
                    empId2a.Text = vm.IdDisplay;

                var empName2a = card.FindName(EmployeeNameTextBlockName) as TextBlock;
                if (empName2a != null)
                    empName2a.Text = vm.DisplayName;

                var empShortName = card.FindName(EmployeeShortName) as TextBlock;
                if (empShortName != null)
                    empShortName.Text = vm.ShortName;

                var empFullName = card.FindName(EmployeeFullName) as TextBlock;
                // Built from FirstName and LastName, unlike employeeName, which takes DisplayName.
                if (empFullName != null)
                    empFullName.Text = $"{vm.FirstName} {vm.LastName}";

                var workerCode = card.FindName(WorkerCodeTextBlockName) as TextBlock;
                if (workerCode != null)
                    workerCode.Text = $"wCode: {vm.WorkerCode}";

                var farmIdPanel = card.FindName(IdPanelName) as WrapPanel;
                if (farmIdPanel != null)
                {
                    // Cleared before refilling so labels from an earlier call on the same card are
                    // not kept.
                    farmIdPanel.Children.Clear();
                    foreach (WorkerFarmId item in vm.FarmIds)
                    {
                        // One fixed-width, right-aligned label per farm ID, so the WrapPanel lines
                        // them up in columns. Example: short code "NF" and EmployeeId 17 give
                        // "NF:17"; with no short code the FarmCode is used.
                        var label = new TextBlock()
                        {
                            Text = (item.FarmShortCode ?? item.FarmCode) + ":" + item.EmployeeId,
                            FontSize = 12,
                            FontWeight = FontWeights.Bold,
                            Width = 90,
                            TextAlignment = TextAlignment.Right,
                        };
                        farmIdPanel.Children.Add(label);
                    }
                }

                var image = card.FindName(PhotoXamlElementName) as Image;
                if (image != null)
                {
                    if (vm.IdCardImage is not null)
                    {
                        image.Source = vm.IdCardImage as BitmapImage;
                        // The photo is forced to the IDCard dimensions and stretched to fill them,
                        // so its aspect ratio is not kept.
                        int width = ImageSizeUtils.ImageDimensionsTable[ImageSize.IDCard].Item1;
                        int height = ImageSizeUtils.ImageDimensionsTable[ImageSize.IDCard].Item2;
                        image.Width = width;
                        image.Height = height;
                        image.Stretch = Stretch.Fill;
                    }
                    else
                    {
                        // Without a photo, the image slot is filled with random noise from
                        // GetRandomImageSource.
                        image.Source = GetRandomImageSource();
                    }
                }

                var banner = card.FindName(LogoBannerXamlElementName) as Image;
                if (banner is not null)
                {
                    // A new BitmapImage is created for each card.
                    banner.Source = GetLogoBitmap();
                    banner.Stretch = Stretch.Fill;
                }
            }
            catch (Exception)
            {
            }
            return card;
        }

        public static BitmapImage GetLogoBitmap()
        {

            // UriSource may only be set between BeginInit and EndInit; EndInit starts loading from
            // the URI.
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            // Pack URI for a resource compiled into the FMS assembly under Assets/Images.
            bitmapImage.UriSource = new Uri(@"pack://application:,,,/FMS;component/Assets/Images/logo-banner.png");
            bitmapImage.EndInit();
            return bitmapImage;
        }

        public static BitmapSource GetRandomImageSource()
        {

            var format = PixelFormats.Bgr32;
            const int width = 150;
            const int height = 90;
            // Rounds bits up to whole bytes: Bgr32 has 32 bits, so 4 bytes per pixel, a stride of
            // 600 and a 54,000-byte buffer for 150 by 90 pixels.
            int bytesPerPixel = (format.BitsPerPixel + 7) / 8;
            int stride = bytesPerPixel * width;
            byte[] imageBits = new byte[stride * height];
            // A new Random on each call; every byte, including the unused fourth byte of each
            // Bgr32 pixel, is random.
            Random random = new Random();
            random.NextBytes(imageBits);

            // 96 DPI makes each pixel one WPF unit, so the image is 150 by 90 units.
            return BitmapSource.Create(width, height, 96, 96, format, null, imageBits, stride);
        }

        /// <summary>
        /// Chooses the card style from the printer's page, then prints one card. It always returns
        /// EmptySuccess once Print has been called.
        /// </summary>
        public static async Task<ResultMessage> PrintBestFit(EmployeeCardVM employeeVM, FarmAppSettings farmApp, bool rotate90)
        {
            IdCardStyle style = IdCardStyle.SquareFold;
            double rotation = rotate90 ? 90 : 0;
            double scaleX = 1;
            double scaleY = 1;

            var print = new RegularPrinter(IDCardPrinterKey, farmApp.LocalConfig, farmApp.Logger);
            var queue = await print.GetQueue(true);
            var size = print.GetPageSizeDots(queue, new Size(300, 300), false);
            var fullSheet = false;
            // A page larger than 150 mm in both directions is treated as a full sheet: the card is
            // laid out at 80 by 80 mm, as a square fold, with a 25-unit margin.
            if (size.Height > ZensaRix.Utils.WpfUnits.MmToDots(150) && size.Width > ZensaRix.Utils.WpfUnits.MmToDots(150))
            {
                size = new Size(ZensaRix.Utils.WpfUnits.MmToDots(80), ZensaRix.Utils.WpfUnits.MmToDots(80));
                fullSheet = true;
                style = IdCardStyle.SquareFold;
            }
            else
            {
                // Width over height. If both are zero the ratio is NaN, every comparison below
                // fails, and the style stays SquareFold.
                var aspectRatio = size.Width / size.Height;
                // An 18% band counts as square: 300 by 250 gives 1.2, outside 0.82 to 1.18, so
                // LandscapeFold; 300 by 280 gives about 1.07, so SquareFold.
                const double tolerance = 18.0 / 100.0;
                if (aspectRatio > (1 - tolerance) && aspectRatio < (1 + tolerance))
                {
                    style = IdCardStyle.SquareFold;
                }
                else if (aspectRatio < 1)
                {
                    style = IdCardStyle.HardPortrait;
                }
                else if (aspectRatio > 1)
                {
                    style = IdCardStyle.LandscapeFold;
                }
            }

            // Square pages hold the passport layout instead of the fold for worker records,
            // including the full-sheet case.
            if (style == IdCardStyle.SquareFold)
            {
                if (employeeVM.WorkerId is not null)
                    style = IdCardStyle.HardPassport;
            }

            // Scale is 1, margin and offsets are zero; only rotation varies with rotate90.
            var pagePrinter = new EmployeeIdLabelGenerator(new[] { employeeVM }, style, scaleX, scaleY, new Thickness(ZensaRix.Utils.WpfUnits.MmToDots(0)), rotation, 0, 0);
            // Only the full-sheet case gets a margin, because its 80 mm card sits on a larger
            // page.
            var thickness = fullSheet ? new Thickness(25) : new Thickness(0);
            print.Print(pagePrinter, queue, thickness, size);
            return ResultMessage.EmptySuccess;
        }

        /// <summary>
        /// Prints one card in the given style at the printer's reported page size with no margin,
        /// without checking that the style suits the page, and returns EmptySuccess once Print has
        /// been called.
        /// </summary>
        public static async Task<ResultMessage> Print(EmployeeCardVM employeeVM, IdCardStyle style, FarmAppSettings farmApp, bool rotate90)
        {
            double rotation = rotate90 ? 90 : 0;
            double scaleX = 1;
            double scaleY = 1;

            var print = new RegularPrinter(IDCardPrinterKey, farmApp.LocalConfig, farmApp.Logger);
            var queue = await print.GetQueue(true);
            var size = print.GetPageSizeDots(queue, new Size(300, 300), false);
            var fullSheet = false;
            var pagePrinter = new EmployeeIdLabelGenerator(new[] { employeeVM }, style, scaleX, scaleY, new Thickness(ZensaRix.Utils.WpfUnits.MmToDots(0)), rotation, 0, 0);
            var thickness = fullSheet ? new Thickness(25) : new Thickness(0);
            print.Print(pagePrinter, queue, thickness, size);
            return ResultMessage.EmptySuccess;
        }
    }
}
