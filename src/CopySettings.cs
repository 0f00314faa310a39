namespace DORDARIA.DB
{
    /// <summary>
    /// The Copy Settings tab's source and target company lists, which AdminOptions.BindData fills.
    /// </summary>
    public class CopySettings
    {
        public CopySettings()
        {
            FromDataBase = new COMMON.DordariaComboBoxData();
            ToDataBase = new COMMON.DordariaComboBoxData();
        }

        public COMMON.DordariaComboBoxData FromDataBase { get; set; }
        public COMMON.DordariaComboBoxData ToDataBase { get; set; }
    }
}
