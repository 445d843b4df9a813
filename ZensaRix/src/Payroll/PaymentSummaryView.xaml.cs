/*
 * Shows a running log of view-model messages as bold, coloured paragraphs in a rich text box. The
 * control subscribes to the view model's message stream when it is loaded and drops the
 * subscription when unloaded, both through one SerialDisposable. Each message takes its colour
 * from a leading tag, which is stripped before display, and the box then scrolls to the newest
 * entry.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Yummy.Employees;
using Yummy.Types;

namespace ZensaRix.Payroll
{
    public partial class PaymentSummaryView : UserControl
    {
        public PaymentSummaryView()
        {
            InitializeComponent();

            this.Loaded += PaymentSummaryView_Loaded;
            // Setting the serial disposable to null disposes the current subscription, so no
            // messages arrive while the control is unloaded; the next Loaded subscribes again.
            this.Unloaded += (s, e) => messageSubscription.Disposable = null;
        }

        private readonly SerialDisposable messageSubscription = new SerialDisposable();

        private void PaymentSummaryView_Loaded(object sender, RoutedEventArgs e)
        {
            // Assigning a new subscription disposes any earlier one, so repeated Loaded events
            // keep at most one live subscription.
            messageSubscription.Disposable = VM.MessageReceived.Subscribe(newMessage);
        }

        private void newMessage(string msg)
        {
            Color color = Colors.White;
            // The tag check is case-sensitive and the substring length equals the tag's length.
            // Example: "errorDisk full" shows "Disk full" in light pink, while untagged text stays
            // white.
            if(msg.StartsWith("error"))
            {
                color = Colors.LightPink;
                msg = msg.Substring(5);
            }
            else if(msg.StartsWith("success"))
            {
                color = Colors.LightGreen;
                msg = msg.Substring(7);
            }

            var fd = MessageLogBox.Document;
            var p = new System.Windows.Documents.Paragraph();
            p.FontWeight = FontWeights.Bold;
            var r = new Run(msg);
            p.Inlines.Add(r);
            p.Foreground = new SolidColorBrush(color);
            fd.Blocks.Add(p);

            MessageLogBox.ScrollToEnd();
        }

        public PaymentSummaryViewModel VM
        {
            // Null when DataContext is not a PaymentSummaryViewModel.
            get { return DataContext as PaymentSummaryViewModel; }
        }
    }
}
