using System.Collections.Generic;
using System.Configuration;
using System.Text;

namespace DORDARIA.COMMON
{
    public static class SessionManager
    {
        public static string UserName;
        public static int UserID;
        public static int LanguageID = 1;

        /// <summary>
        /// The running version, "x.y.z" from the Version setting; with the dots removed it is
        /// compared as a number.
        /// </summary>
        public static string VersionNo = ConfigurationManager.AppSettings["Version"];

        /// <summary>
        /// The elements of the licence that ForwardProgress accepted, by name (EFeature1 to
        /// EFeature4, Modules and the rest).
        /// </summary>
        public static Dictionary<string, string> LicenseSettings = new Dictionary<string, string>();

        public static Dictionary<string, string> PersonalSettings = new Dictionary<string, string>();

        /// <summary>
        /// The licensed modules in the form the version upgrade takes, for example
        /// &lt;XML&gt;&lt;Row Mod="BASE"/&gt;&lt;Row Mod="MRP"/&gt;&lt;/XML&gt;.
        /// </summary>
        public static string GetModuleXML()
        {
            StringBuilder xml = new StringBuilder("<XML>");
            string modules;
            if (LicenseSettings.TryGetValue("Modules", out modules))
            {
                foreach (string module in modules.Split(','))
                {
                    if (module.Trim().Length > 0)
                        xml.Append("<Row Mod=\"").Append(Util.EncodeXML(module.Trim())).Append("\"/>");
                }
            }
            return xml.Append("</XML>").ToString();
        }
    }
}
