using System.Windows.Controls;

namespace ZensaRix.Setup
{
	/// <summary>
	/// Interaction logic for PunnetTypePriceEditView.xaml
	/// </summary>
	public partial class PunnetTypePriceEditView : UserControl
	{
		/// <summary>
		/// Builds the control from its XAML. This class adds no code of its own.
		/// </summary>
		public PunnetTypePriceEditView()
		{
			InitializeComponent();
		}
	}
}
