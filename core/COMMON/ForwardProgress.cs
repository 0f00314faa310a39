using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace DORDARIA.COMMON
{
    /// <summary>
    /// The licence. The vendor issues, for the code that GetFormattedCode shows, a licence file
    /// (named by the LicenseFile setting, beside the program): an XML document of named elements
    /// (Code, Server, Expiry, Users, SiteMap, SiteLicenses, Modules, EFeature1 to EFeature4),
    /// encrypted by Util.EncryptString with that code as passphrase.
    /// </summary>
    public class ForwardProgress
    {
        /// <summary>
        /// The database whose sessions and sites the License tab shows (0 is DORDARIA2C).
        /// </summary>
        public static int LCDBIndex;

        /// <summary>
        /// Minutes without access after which a session no longer counts as in use.
        /// </summary>
        public static int SessionRefreshTime = 5;

        public static string[] SiteLicenses = new string[0];

        /// <summary>
        /// This machine's code, the same on every call, in groups of four for reading out.
        /// </summary>
        public string GetFormattedCode()
        {
            byte[] hash;
            using (SHA256 sha = SHA256.Create())
            {
                hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName.ToUpperInvariant() + "|" + Environment.ProcessorCount + "|" + Environment.Is64BitOperatingSystem));
            }
            StringBuilder code = new StringBuilder();
            for (int i = 0; i < 8; i++)
            {
                if (i > 0 && i % 2 == 0)
                    code.Append('-');
                code.Append(hash[i].ToString("X2"));
            }
            return code.ToString();
        }

        /// <summary>
        /// Reads and checks the licence. Code "1": no licence file; "2": it cannot be read or does
        /// not decrypt with this machine's code; "3": it is for another machine; "7": a server
        /// licence is asked and this is not one; "6": it has expired. On success the licence's
        /// elements fill SessionManager.LicenseSettings and SiteLicenses.
        /// </summary>
        public bool CheckForwardProgress(bool Server, out string Code, out string Message)
        {
            string text, value, machineCode = GetFormattedCode();
            Code = ReadLicense(out text);
            Dictionary<string, string> settings = new Dictionary<string, string>();
            try
            {
                if (Code == "")
                {
                    string xml = Util.DecryptString(text, machineCode);
                    if (xml == text)
                        throw new FormatException("The licence does not decrypt with this machine's code");
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.XmlResolver = null;
                    xDoc.LoadXml(xml);
                    foreach (XmlNode node in xDoc.DocumentElement.ChildNodes)
                    {
                        settings[node.Name] = node.InnerText.Trim();
                    }
                    if (!settings.TryGetValue("Code", out value) || value != machineCode)
                        Code = "3";
                    else if (Server && (!settings.TryGetValue("Server", out value) || value.ToUpper() != "TRUE"))
                        Code = "7";
                    else if (settings.TryGetValue("Expiry", out value) && DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture) < DateTime.Today)
                        Code = "6";
                }
            }
            catch (XmlException)
            {
                Code = "2";
            }
            catch (FormatException)
            {
                Code = "2";
            }
            if (Code != "")
            {
                Message = "Invalid license (" + Code + ")";
                return false;
            }
            SessionManager.LicenseSettings = settings;
            SiteLicenses = settings.TryGetValue("SiteLicenses", out value) && value.Length > 0 ? value.Split(',') : new string[0];
            Message = "";
            return true;
        }

        private static string ReadLicense(out string text)
        {
            text = null;
            string file = ConfigurationManager.AppSettings["LicenseFile"];
            if (string.IsNullOrEmpty(file))
                return "1";
            file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
            if (!File.Exists(file))
                return "1";
            try
            {
                text = File.ReadAllText(file).Trim();
                return "";
            }
            catch (IOException)
            {
                return "2";
            }
        }

        /// <summary>
        /// Checks the licence file again and, when it is valid, stores it in DORDARIA2C.
        /// </summary>
        public static bool UploadLicense(out string Message)
        {
            string Code, text;
            if (!new ForwardProgress().CheckForwardProgress(false, out Code, out Message))
                return false;
            ReadLicense(out text);
            long retValue;
            new DBHandler.DBHandler().GetAccessRights(12, 0, text, "", out retValue);
            Message = retValue > 0 ? "License updated successfully" : "Error in updating license";
            return retValue > 0;
        }

        public static void GetLinceInfo(out int Count, out DateTime? Expiry, out bool SiteMap)
        {
            string value;
            Count = SessionManager.LicenseSettings.TryGetValue("Users", out value) ? Convert.ToInt32(value) : 0;
            Expiry = null;
            if (SessionManager.LicenseSettings.TryGetValue("Expiry", out value))
                Expiry = DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            SiteMap = SessionManager.LicenseSettings.TryGetValue("SiteMap", out value) && value.ToUpper() == "TRUE";
        }

        /// <summary>
        /// Ends the login session with this GUID in the database that LCDBIndex selects.
        /// </summary>
        public static void KillLoginSession(string GUID)
        {
            long retValue;
            new DBHandler.DBHandler().GetAccessRights(11, LCDBIndex, GUID, "", out retValue);
        }
    }
}
