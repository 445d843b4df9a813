using System.Windows.Controls;

namespace ZensaRix.Setup
{
    /// <summary>The fields setup page: this season's fields, and the form of the selected field.</summary>
    public partial class FieldsSetupView : UserControl
    {
        public FieldsSetupView()
        {
            InitializeComponent();
        }
    }
}
