using System.Windows.Controls;

namespace ZensaRix.Setup
{
	/// <summary>
	/// Interaction logic for PackingPriceSetupView.xaml
	/// </summary>
	public partial class PackingPriceSetupView : UserControl
	{
		/// <summary>
		/// Builds the control from its XAML. This class adds no code of its own.
		/// </summary>
		public PackingPriceSetupView()
		{
			InitializeComponent();
		}
	}
}
