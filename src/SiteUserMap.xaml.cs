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
		/// Window with only a Close button; the Loaded handler does nothing, so no site-user data
		/// is read or written here.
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
	}
    
}
