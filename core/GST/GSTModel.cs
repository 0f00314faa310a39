using DORDARIA.VAT;

namespace DORDARIA.GST
{
    public static class GSTModel
    {
        public static string VersionNo;

        /// <summary>
        /// The GST module's version recorded in DORDARIA2C ("0.0" before its first scripts), or ""
        /// when the database cannot be read.
        /// </summary>
        public static string GetVersion()
        {
            string Error;
            return ModuleScripts.GetVersion("GST", out Error);
        }

        public static void ExecuteScripts(double VersionNO)
        {
            ModuleScripts.ExecuteScripts("GST", VersionNO);
        }

        public static void InsertScripts(double VersionNO)
        {
            ModuleScripts.InsertScripts("GST", VersionNO, false);
        }
    }
}
