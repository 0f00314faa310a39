using System.Windows;

namespace DORDARIA.DB
{
	/// <summary>
	/// The view over MachineLicenseViewModel, which LicenseTab hands in as DataContext.
	/// </summary>
	public partial class MachineLicense : Window
	{
		public MachineLicense()
		{
			this.InitializeComponent();
		}
	}
}
