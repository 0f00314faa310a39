/*
 * Keeps a module's database scripts in step with the script folders beside the program. VATModel
 * only passes "VAT" to ModuleScripts, which does the work. GetVersion reads the module's highest
 * version from ADM_Versions in database 0. ExecuteScripts and InsertScripts then take every
 * version folder above a given number, in ascending order. ExecuteScripts runs that folder's
 * .BrateLin files. InsertScripts stores the files through SetScript and finally records the last
 * folder's name as the module's version.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using DORDARIA.COMMON;

namespace DORDARIA.VAT
{
    public static class VATModel
    {
        public static string VersionNo;

        /// <summary>
        /// The VAT module's version recorded in DORDARIA2C ("0.0" before its first scripts), or ""
        /// with the server's text in Error when the database cannot be read.
        /// </summary>
        public static string GetVersion(out string Error)
        {
            return ModuleScripts.GetVersion("VAT", out Error);
        }

        public static void ExecuteScripts(double VersionNO)
        {
            ModuleScripts.ExecuteScripts("VAT", VersionNO);
        }

        public static void InsertScripts(double VersionNO, bool IsCentral)
        {
            ModuleScripts.InsertScripts("VAT", VersionNO, IsCentral);
        }
    }

    /// <summary>
    /// A module's scripts, from the folder &lt;module&gt;Scripts beside the program, with one
    /// folder per version, brought in as Login brings in the base scripts: ExecuteScripts runs the
    /// central (.BrateLin) scripts newer than the version in DORDARIA2C, and InsertScripts stores
    /// the company scripts (the central ones too with IsCentral) for the version upgrade, then
    /// records the module's newest version.
    /// </summary>
    internal static class ModuleScripts
    {
        internal static string GetVersion(string Module, out string Error)
        {
            Error = "";
            try
            {
                // Versions are ranked as integers with their dots removed, so "1.10" (110)
                // outranks "1.9" (19); isnull returns "0.0" when the module has no row.
                return DBHandler.DBHandler.Fill(0, "select isnull((select top 1 VersionNo from ADM_Versions where Module = @Module order by convert(int, replace(VersionNo, '.', '')) desc), '0.0')",
                    "@Module", Module).Tables[0].Rows[0][0].ToString();
            }
            catch (Exception ex)
            {
                Logger.ErrorLog(Module, "GetVersion", ex.Message, ex);
                Error = ex.Message;
                return "";
            }
        }

        private static DirectoryInfo[] Folders(string Module, double VersionNO)
        {
            DirectoryInfo d = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Module + "Scripts"));
            if (!d.Exists)
                return new DirectoryInfo[0];
            double dblversion;
            // Folder names are compared with their dots removed, so folder "1.2" counts as 12 and
            // is kept for VersionNO 11. Names that do not parse are skipped.
            return d.GetDirectories().Where(a => Double.TryParse(a.Name.Replace(".", ""), out dblversion) && dblversion > VersionNO)
                .OrderBy(a => Convert.ToDouble(a.Name.Replace(".", ""))).ToArray();
        }

        private static string ReadScript(FileInfo File)
        {
            // Only "GO" and "go" directly followed by CRLF are stripped, which joins the file into
            // one batch.
            return System.IO.File.ReadAllText(File.FullName).Replace("GO\r\n", "").Replace("go\r\n", "");
        }

        internal static void ExecuteScripts(string Module, double VersionNO)
        {
            DBHandler.DBHandler dbHandler = new DBHandler.DBHandler();
            foreach (DirectoryInfo dir in Folders(Module, VersionNO))
            {
                // Folders come in version order and files in name order, so scripts run in that
                // sequence.
                foreach (FileInfo file in dir.GetFiles("*.BrateLin").OrderBy(f => f.Name))
                {
                    string Result;
                    // A failed script is only logged through Result; the loop goes on with the
                    // next file.
                    dbHandler.ExecuteScript(0, ReadScript(file), out Result);
                    Logger.DebugLog(Module, "ExecuteScripts", dir.Name + ":" + file.Name + " " + Result);
                }
            }
        }

        internal static void InsertScripts(string Module, double VersionNO, bool IsCentral)
        {
            DBHandler.DBHandler dbHandler = new DBHandler.DBHandler();
            string version = null;
            long Result;
            foreach (DirectoryInfo dir in Folders(Module, VersionNO))
            {
                int ScriptCount = 0;
                foreach (FileInfo file in dir.GetFiles().OrderBy(f => f.Name))
                {
                    // The extension test ignores case.
                    bool central = String.Compare(file.Extension, ".BrateLin", true) == 0;
                    if (central && !IsCentral)
                        continue;
                    ArrayList ScriptDetails = new ArrayList();
                    ScriptDetails.Add(central ? 1 : 0);
                    ScriptDetails.Add(dir.Name);
                    ScriptDetails.Add(ReadScript(file));
                    // The number restarts at 1 in each folder and counts only the files that are
                    // stored.
                    ScriptDetails.Add(++ScriptCount);
                    // For company scripts the type is the extension without its dot and its last
                    // two characters, e.g. ".ABCDE" gives "ABC"; an extension under three
                    // characters makes Substring throw.
                    ScriptDetails.Add(central ? Module : file.Extension.Substring(1, file.Extension.Length - 3));
                    ScriptDetails.Add(1);
                    Logger.DebugLog(Module, "InsertScripts", dir.Name + ":" + file.Name + " " + dbHandler.SetScript(0, ScriptDetails, out Result));
                }
                // The version is set even when a folder has no stored files, so it ends as the
                // highest folder.
                version = dir.Name;
            }
            // Stays null when no folder is newer, and then nothing is recorded.
            if (version != null)
            {
                ArrayList user = new ArrayList();
                // The entry starts with 2 where script entries start with 1 or 0, and carries the
                // folder name, the current user and the module.
                user.Add(2);
                user.Add(version);
                user.Add(SessionManager.UserName);
                user.Add(0);
                user.Add(Module);
                user.Add(1);
                dbHandler.SetScript(0, user, out Result);
            }
        }
    }
}
