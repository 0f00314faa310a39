namespace DORDARIA.GST
{
    /// <summary>
    /// The GST module's window: like the VAT one, it shows the companies that it is handed.
    /// </summary>
    public class GSTAdminOptions : DORDARIA.VAT.AdminOptions
    {
        public GSTAdminOptions()
        {
            Title = "GST Admin Options";
        }
    }
}
