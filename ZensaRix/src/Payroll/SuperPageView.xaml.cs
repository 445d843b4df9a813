/*
 * Shows the view model's messages in a rich text log, appending each one as a bold white
 * paragraph, except the message "clear", which empties the log instead. The subscription is made
 * when the control loads and dropped when it unloads, through one SerialDisposable.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace ZensaRix.Payroll
{
    /// <summary>
    /// Interaction logic for SuperPageView.xaml
    /// </summary>
    public partial class SuperPageView : UserControl
    {
        public SuperPageView()
        {
            this.InitializeComponent();
            this.Loaded += SuperPageView_Loaded;
            // Setting the SerialDisposable to null disposes the current subscription, so no
            // messages arrive while the control is unloaded.
            this.Unloaded += (s, e) => messageSubscription.Disposable = null;
        }

        private readonly SerialDisposable messageSubscription = new SerialDisposable();

        private void SuperPageView_Loaded(object sender, RoutedEventArgs e)
        {
            // VM is read from DataContext at load time, so the DataContext must be a
            // SuperPageViewModel by then; assigning a new subscription disposes the previous one,
            // so repeated loads don't stack handlers.
            messageSubscription.Disposable = VM.MessageReceived.Subscribe(newMessage);
        }

        private void newMessage(string msg)
        {
            Color color = Colors.White;
            var doc = MessageLogBox.Document;

            if (msg == "clear")
            {
                doc.Blocks.Clear();
            }
            else
            {
                var p = new Paragraph();
                p.FontWeight = FontWeights.Bold;
                var run = new Run(msg);
                p.Inlines.Add(run);
                p.Foreground = new SolidColorBrush(color);
                doc.Blocks.Add(p);
            }

            // Scrolling after both branches keeps the newest line in view.
            MessageLogBox.ScrollToEnd();
        }

        public SuperPageViewModel VM
        {
            get
            {
                return this.DataContext as SuperPageViewModel;
            }
        }

    }
}
