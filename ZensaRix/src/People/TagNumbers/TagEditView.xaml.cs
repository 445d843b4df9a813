/*
 * Code-behind for a tag-number edit view whose add button runs the bound view model's add command,
 * then moves focus back to the employee-id input.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZensaRix.People.TagNumbers
{
    /// <summary>
    /// Interaction logic for TagEditView.xaml
    /// </summary>

    public partial class TagEditView : UserControl
    {
        public TagEditView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Null whenever DataContext is not a TagNumberEditVM.
        /// </summary>
        public TagNumberEditVM? VM => DataContext as TagNumberEditVM;

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
          VM.AddCommand.Execute();
          // 回到輸入區
          inputEmployeeId.Focus();
        }
    }
}
