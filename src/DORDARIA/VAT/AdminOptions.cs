using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace DORDARIA.VAT
{
    /// <summary>
    /// The VAT module's window. The module's own screens are not part of this program: it shows
    /// the companies that it is handed.
    /// </summary>
    public class AdminOptions : Window
    {
        public DataTable CompanyListdt;
        public string UserName;
        public int UserID;

        public AdminOptions()
        {
            Title = "VAT Admin Options";
            Width = 500;
            Height = 400;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Loaded += delegate { Content = new DataGrid { ItemsSource = CompanyListdt.DefaultView, IsReadOnly = true }; };
        }
    }
}
