/*
 * Turns a stream of stored XAML into a FlowDocument, and wraps a FlowDocument in a scrolling,
 * uniformly scaled, centred control. When parsing fails, the returned document shows the error
 * message and the raw stream text instead of throwing.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;

namespace Yummy.WpfShell.Reports
{
    public class XamlReporter
    {
        /// <summary>
        /// Turn a saved stream of XAML (inserted into DB as a text field) into an in-memory FlowDocument.
        /// Old-school and simple but very cryptic on error.
        /// </summary>
        public static FlowDocument ProduceFlowDocument(Stream xamlStream)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            XmlReader xmlReader = XmlReader.Create(xamlStream, settings);

            FlowDocument flowDocument = new FlowDocument();
            // On success this placeholder document is replaced; on failure the error paragraphs
            // are appended after it.
            flowDocument.Blocks.Add(new Paragraph(new Run("Hello")));

            try
            {
                // If the XAML root is not a FlowDocument, the as cast yields null, and null is
                // returned.
                flowDocument = XamlReader.Load(xmlReader) as FlowDocument;
            }
            catch (Exception e)
            {
              
                MemoryStream memoryStream = new MemoryStream();
                // Rewinds the stream so the whole text is copied, not just the unread rest; this
                // needs a seekable stream. The bytes are decoded as UTF-8.
                xamlStream.Seek(0, SeekOrigin.Begin);
      
                xamlStream.CopyTo(memoryStream);
                string s = Encoding.UTF8.GetString(memoryStream.ToArray());
 
                flowDocument.Blocks.Add(new Paragraph(new Run("ERROR")));
                flowDocument.Blocks.Add(new Paragraph(new Run(e.Message)));
                flowDocument.Blocks.Add(new Paragraph());
                flowDocument.Blocks.Add(new Paragraph(new Run(s)));
            }

            return flowDocument;
        }


        public static Control CenterAndStretch(FlowDocument flow)
        {
            FlowDocumentScrollViewer fdsv = new FlowDocumentScrollViewer();
            fdsv.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            fdsv.Document = flow;

            // The Viewbox scales the viewer uniformly inside a margin of 15 at the sides and 10 at
            // the top and bottom.
            Viewbox viewBox = new Viewbox();
            viewBox.Stretch = Stretch.Uniform;
            viewBox.Margin = new Thickness(15, 10, 15, 10);
            viewBox.HorizontalAlignment = HorizontalAlignment.Center;
            viewBox.VerticalAlignment = VerticalAlignment.Stretch;

            viewBox.Child = fdsv;

            UserControl uc = new UserControl();
            uc.Content = viewBox;

            return uc;
        }


    }
}
