using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Yummy.Payroll;

namespace ZensaRix.Payroll
{
    /// <summary>
    /// Interaction logic for BrowsePayslipsView.xaml
    /// </summary>
    public partial class BrowsePayslipsView : UserControl
    {
        public BrowsePayslipsView()
        {
            InitializeComponent();
            Loaded += BrowsePayslipsView_Loaded;
            Unloaded += BrowsePayslipsView_Unloaded;

        }
        private IDisposable messageSubscription;

        private void BrowsePayslipsView_Unloaded(object sender, RoutedEventArgs e)
        {
            messageSubscription?.Dispose();
            messageSubscription = null;
        }

        private void BrowsePayslipsView_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribe to the MessageReceived branch of the ViewModel.  Whenever it sees a message
            //  event, it will call the local function newMessage to deal with it.
            messageSubscription?.Dispose();
            messageSubscription = VM.MessageReceived.Subscribe(newMessage);
            // Hooked only after Loaded, so selection changes before then never reach the
            // ViewModel.
            payslipsList.SelectionChanged -= PayslipsList_SelectionChanged;
            payslipsList.SelectionChanged += PayslipsList_SelectionChanged;

        }
        private void PayslipsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // If one or more was selected, get them from payslipsList.SelectedItems:
            if (payslipsList.SelectedItems.Count == 1)
            {
                VM.LoadPayslip(payslipsList.SelectedItem as PayslipDisplayViewModel);
            }
            else if(payslipsList.SelectedItems.Count == 0)
            {
                // With nothing selected SelectedItem is null, so LoadPayslip receives null here,
                // for example after Unselect or an out-of-range index.
                VM.LoadPayslip(payslipsList.SelectedItem as PayslipDisplayViewModel);
            }
            else if(payslipsList.SelectedItems.Count > 0)
            {
                // Cast throws if any selected item is not a PayslipDisplayViewModel, unlike the
                // "as" casts above, which yield null.
                VM.SelectPayslips(payslipsList.SelectedItems.Cast<PayslipDisplayViewModel>());
            }
        }
        /// <summary>
        /// Acts on the message text: "clear", "next", "previous" and "index:" prefixes are commands
        /// and are never logged; any other text is logged, so a message equal to a command word
        /// cannot be shown.
        /// </summary>
        private void newMessage(string msg)
        {
            // Append the message to the Textbox
            Color white = Colors.White;
            FlowDocument document = MessageLogBox.Document;

            // If the message says "clear", clear the message stack and abort:
            if (msg == "clear")
            {
                document.Blocks.Clear();
            }
            else if(msg == "next")
            {
                // Assigned without a bounds check: past the last item WPF treats an out-of-range
                // index as no selection, which raises SelectionChanged with zero items.
                payslipsList.SelectedIndex = payslipsList.SelectedIndex + 1;
            }
            else if(msg == "previous")
            {
                payslipsList.SelectedIndex = payslipsList.SelectedIndex - 1;
            }
            else if(msg.StartsWith("index:"))
            {
                // Set the index of payslipsList, if msg.Substring(6) is a valid number:
                if(int.TryParse(msg.Substring(6), out int index))
                {
                    // A parsed value outside the list, such as -1, leaves nothing selected, which
                    // routes to the zero-count branch of the selection handler.
                    payslipsList.SelectedIndex = index;
                }
            }
            else
            {
                Paragraph paragraph1 = new Paragraph();
                paragraph1.FontWeight = FontWeights.Bold;
                Run run1 = new Run(msg);

                // Add the Run to the Paragraph
                paragraph1.Inlines.Add(run1);

                // Set the forecolor:
                paragraph1.Foreground = new SolidColorBrush(white);

                // Add the paragraph to the document
                document.Blocks.Add(paragraph1);

                MessageLogBox.ScrollToEnd();
            }
        }
        public BrowsePayslipsViewModel VM
        {
            // Null until a BrowsePayslipsViewModel is set as DataContext; every VM call assumes
            // one is present by then.
            get { return DataContext as BrowsePayslipsViewModel; }
        }

        private void ButtonUnselect_Click(object sender, RoutedEventArgs e)
        {
            payslipsList.UnselectAll();
        }
    }
}
