using System.Windows;
using System.Windows.Controls;
using System.Data;
using DORDARIA.COMMON;
using System.Data.SqlClient;
using SqlDataAdapter = System.Data.SqlClient.SqlDataAdapter;
using SqlCommand = System.Data.SqlClient.SqlCommand;
using DataTable = System.Data.DataTable;
using System.Windows.Threading;
using DORDARIA.MODEL;
using DORDARIA.DBHandler;
using Microsoft.Win32;
using System.Windows.Forms;
using DORDARIA.VAT;
using DORDARIA.VIEW.Behavior;
using DORDARIA.VIEW;

namespace DORDARIA.DB
{
	/// <summary>
	/// Interaction logic for SiteUserMap.xaml
	/// </summary>
	public partial class SiteUserMap : Window
	{
		/// <summary>
		/// The view over SiteUserMapViewModel, which LicenseTab hands in as DataContext; the
		/// Loaded handler does nothing.
		/// </summary>
		public SiteUserMap()
		{
			this.InitializeComponent();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{

		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// A site chosen here runs the combo's SelectionChangedCommand, which reloads both user lists.
		/// </summary>
		private void Site_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			SiteUserMapViewModel vm = (SiteUserMapViewModel)this.DataContext;
			vm.COMBO.SelectionChangedCommand.Execute(vm.COMBO.SelectedValue);
		}
	}
    
}
