/*
 * Runs the startup and login window. On load it checks the license, then either creates the
 * database on a background worker or shows the login panel. Login reads the user's record through
 * DBHandler and compares the typed password with the stored one, decrypting it when it is flagged
 * as encrypted. It then checks the database version and the account status, replays versioned
 * script folders from AppData, and opens AdminOptions with the company list. Each script method
 * processes the AppData subfolders whose names, with the dots removed, parse to a number above a
 * given version, in ascending order: .BrateLin files are executed or stored, and other files are
 * stored through SetScript.
 */
namespace DORDARIA.DB
{
    #region References
    using System;
    using System.Collections;
    using System.Configuration;
    using System.ComponentModel;
    using System.Data;
    using System.Windows;
    using System.Windows.Controls;
    using DORDARIA.COMMON;
    using DORDARIA.DBHandler;
    using System.Linq;
    using System.IO;
    using System.Threading;
    using System.Globalization;
    #endregion

    /// <summary>
    /// Interaction logic for Login.xaml
    /// </summary>
    public partial class Login
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Login" /> class.
        /// </summary>
        public Login()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Validates the two fields and then runs CheckLogin. The outcome is reported only through
        /// lblMessage or through the dialogs CheckLogin opens.
        /// </summary>
        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            Logger.DebugLog("DB Login", "Login Click", "Entering");
            // The label is made visible up front because every branch below writes its result into
            // it.
            this.lblMessage.Visibility = Visibility.Visible;
            // Trim means a name or password of only spaces counts as empty. The password itself is
            // later compared untrimmed.
            if (this.txtUsername.Text.Trim() == "")
            {
                this.lblMessage.Text = "Enter user name";
            }
            else if (this.txtPassword.Password.Trim() == "")
            {
                this.lblMessage.Text = "Enter password";
            }
            else
            {
                this.CheckLogin(0);
            }
            Logger.DebugLog("DB Login", "Login Click", "Exiting");
        }
        /// <summary>
        /// Every path returns false, so callers learn the outcome only from lblMessage, the hidden
        /// window and the AdminOptions dialog.
        /// </summary>
        private bool CheckLogin(int CompanyIndex)
        {
            Logger.DebugLog("DB Login", "CheckLogin", "Exiting");
            // Positional arguments for GetUserDetails: the user name, then 1. The order must match
            // what DBHandler reads.
            ArrayList userdetails = new ArrayList();
            userdetails.Add(this.txtUsername.Text);
            userdetails.Add(1);
            long result;
            DBHandler dB = new DBHandler();           
            // The code reads up to four tables: table 0 is the user row (Password, IsPassEncr,
            // UserName, Status, UserID), table 1 is the company list, and tables 2 and 3 each hold
            // a version value in their first cell.
            DataSet ds = dB.GetUserDetails(0, userdetails, out result);
            // A failed lookup comes back as a row carrying an ErrorMessage column, so that column
            // routes the result to the else branch even when a row exists.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && !ds.Tables[0].Columns.Contains("ErrorMessage"))
            {
                string dbpwd = ds.Tables[0].Rows[0]["Password"].ToString();
                // IsPassEncr is optional; without it, the Password column is compared as plain
                // text.
                if (ds.Tables[0].Columns.Contains("IsPassEncr") && Convert.ToBoolean(ds.Tables[0].Rows[0]["IsPassEncr"]))
                {
                    // Decrypts with the user name as key. If the output equals the input, the
                    // value is decrypted again with an empty key instead.
                    dbpwd = Util.DecryptString(ds.Tables[0].Rows[0]["Password"].ToString(), ds.Tables[0].Rows[0]["UserName"].ToString());
                    if (dbpwd == ds.Tables[0].Rows[0]["Password"].ToString())
                    {
                        dbpwd = Util.DecryptString(ds.Tables[0].Rows[0]["Password"].ToString(), "");
                    }
                }
                if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0 && (Convert.ToDouble(ds.Tables[2].Rows[0][0].ToString().Replace(".", ""))) < 2100)
                {
                    this.lblMessage.Text = "Use Old DB to upgrade.";
                    return false;
                }
                // Exact, case-sensitive comparison against the untrimmed password box.
                if (dbpwd != this.txtPassword.Password)
                {
                    this.lblMessage.Text = "Invalid password";
                }
                else if (ds.Tables[0].Rows[0]["Status"].ToString() != "Active")
                {
                    // Any Status other than the exact text Active is treated as blocked.
                    this.lblMessage.Text = "ID is Blocked";
                }
                else
                {
                    // The login window is hidden before the scripts run and stays hidden after the
                    // AdminOptions dialog closes.
                    this.Hide();
                    if (ds.Tables.Count > 1)
                    {
                        if (ds.Tables.Count > 2 && ds.Tables[2].Rows.Count > 0)
                        {
                            this.ExecuteScripts(Convert.ToDouble(ds.Tables[2].Rows[0][0].ToString().Replace(".", "")));
                            this.InsertScripts(Convert.ToDouble(ds.Tables[2].Rows[0][0].ToString().Replace(".", "")));
                            if (ds.Tables.Count > 3)
                            {
                                // Table 3 carries a separate version for InsertScripts2C; without
                                // it, every numbered folder is considered.
                                this.InsertScripts2C(Convert.ToDouble(ds.Tables[3].Rows[0][0].ToString().Replace(".", "")));
                            }
                            else
                            {
                                this.InsertScripts2C(0);
                            }
                        }
                        else
                        {
                            // Without a version table, ExecuteScripts starts above 105 while both
                            // insert passes start from 0.
                            this.ExecuteScripts(105);
                            this.InsertScripts(0);
                            this.InsertScripts2C(0);
                        }

                           // The session user name is set before the dialog opens so code run from
                           // AdminOptions can read it.
                           SessionManager.UserName = this.txtUsername.Text;
                        AdminOptions objAdmin = new AdminOptions();
                        objAdmin.CompanyListdt = ds.Tables[1];
                        objAdmin.UserName = this.txtUsername.Text;
                        // UserID is optional in the result; without it, the dialog gets user 1.
                        if (ds.Tables[0].Columns.Contains("UserID"))
                        {
                            objAdmin.UserID = Convert.ToInt32(ds.Tables[0].Rows[0]["UserID"].ToString());
                        }
                        else
                        {
                            objAdmin.UserID = 1;
                        }
                        // ShowDialog blocks here until AdminOptions closes.
                        objAdmin.ShowDialog();                        
                    }
                }
            }
            else
            {
                // Both the ErrorMessage and ServerMessage texts are logged when present, but the
                // user always sees the same generic label, including when no data came back at
                // all.
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Columns.Contains("ErrorMessage"))
                {
                    Logger.ErrorLog("DB Login", "CheckLogin", "Error Message" + ds.Tables[0].Rows[0]["ErrorMessage"].ToString());
                }
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Columns.Contains("ServerMessage"))
                {
                    Logger.ErrorLog("DB Login", "CheckLogin", "Error Message" + ds.Tables[0].Rows[0]["ServerMessage"].ToString());
                }
                this.lblMessage.Text = "Invalid user name";
            }
            return false;
        }
        /// <summary>
        /// Cancel and Close both end the whole application rather than only this window.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Follows the same scheme as InsertScripts, but reads folders from a fixed absolute path
        /// and sends a seven-item list with an extra trailing 1.
        /// </summary>
        private void TestInsertScripts(double VersionNO)
        {
            Logger.DebugLog("DB Login", "InsertScripts", "Entering InsertScripts");
            DBHandler dbHandler = new DBHandler();
            FileInfo[] files;
            string script;
            string path = @"D:\DordariaRevDB2100\AppData";
            double dblversion;
            DirectoryInfo d = new DirectoryInfo(path);
            double scriptcount = 0;
            double successscriptcount = 1, Failedcount = 0;
            // A missing folder yields an empty array, so this counting pass does nothing instead
            // of throwing.
            foreach (var dir in d.Exists ? d.GetDirectories() : new DirectoryInfo[0])
            {
                if (Double.TryParse(dir.Name.Replace(".", ""), out dblversion) && Convert.ToDouble(dir.Name.Replace(".", "")) > VersionNO)
                {
                    files = dir.GetFiles();
                    scriptcount = scriptcount + (dir.GetFiles().Length - dir.GetFiles("*.BrateLin").Length);
                }
            }
            if (d.Exists)
            {
                DirectoryInfo[] Dirs;
                Dirs = d.GetDirectories().Where(a => Double.TryParse(a.Name.Replace(".", ""), out dblversion)).OrderBy(a => Convert.ToDouble(a.Name.Replace(".", ""))).ToArray();

                foreach (var dir in Dirs)
                {
                    if (Double.TryParse(dir.Name.Replace(".", ""), out dblversion) && Convert.ToDouble(dir.Name.Replace(".", "")) > VersionNO)
                    {
                        files = dir.GetFiles();
                        int index = 0, ScriptCount = 0;
                        while (index < files.Length)
                        {
                            try
                            {
                                // A continue inside try still runs finally, so index advances and
                                // the loop cannot stall on a skipped file.
                                if (String.Compare(files[index].Extension, ".BrateLin", true) == 0)
                                { continue; }
                                script = File.ReadAllText(files[index].FullName);
                                if (script.Length > 0)
                                {
                                    // Only GO or go followed by CRLF is removed. Batch separators
                                    // in other casing, or at the end of a file with no line break,
                                    // stay in the text.
                                    script = script.Replace("GO\r\n", "").Replace("go\r\n", "");
                                    System.Collections.ArrayList ScriptDetails = new System.Collections.ArrayList();
                                    ScriptDetails.Add(0);
                                    ScriptDetails.Add(dir.Name);
                                    ScriptDetails.Add(script);
                                    ScriptDetails.Add(++ScriptCount);
                                    // .REVENUDB files are tagged BASE. Any other extension loses
                                    // its dot and last two characters: .ABCD becomes AB. An
                                    // extension shorter than three characters makes Substring
                                    // throw, which is logged as a failure for that file.
                                    ScriptDetails.Add(String.Compare(files[index].Extension, ".REVENUDB", true) == 0 ? "BASE" : files[index].Extension.Substring(1, files[index].Extension.Length - 3));
                                    ScriptDetails.Add(1);
                                    ScriptDetails.Add(1);
                                    Logger.DebugLog("DB Login", "InsertScripts", "Executing" + dir.Name + ":" + files[index].Name);
                                    long Result;
                                    // An exception from SetScript is caught per file, so one bad
                                    // script does not stop the remaining files or folders.
                                    dbHandler.SetScript(0, ScriptDetails, out Result);
                                    Logger.DebugLog("DB Login", "InsertScripts", "Success" + dir.Name + ":" + files[index].Name);
                                    successscriptcount++;
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.ErrorLog("DB Login", "InsertScripts", "Failed" + dir.Name + ":" + files[index].Name + " Message" + ex.Message);
                                Failedcount++;
                            }
                            finally
                            {
                                index++;
                            }
                        }
                    }
                }
            }
            Logger.DebugLog("DB Login", "InsertScripts", "Exiting InsertScripts");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Logging and database work start only after the license check passes. On failure,
            // CheckLic has already shown the reason.
            if (CheckLic())
            {
                Logger.Instance();
                Logger.InfoLog("OnStartup: DB Logger Instance Created Successfully");
                Logger.InfoLog("OnStartup: DB Application Starting...");

                DBHandler db = new DBHandler();
                if (!db.IsDatabaseExists())
                {
                    Logger.DebugLog("DB Login", "load", "No Database Exists");
                    // The progress panel replaces the login panel until worker_RunWorkerCompleted
                    // restores it.
                    this.pnlLogin.Visibility = Visibility.Collapsed;
                    pnlProgress.Visibility = Visibility.Visible;
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += new DoWorkEventHandler(worker_DoWork);
                    worker.RunWorkerAsync();
                    worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                    return;
                    
                }
                else
                {
                    this.pnlLogin.Visibility = Visibility.Visible;
                    pnlProgress.Visibility = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// Returns true and hides the license area when the check passes. Otherwise it shows the
        /// formatted code and a message, and hides the login fields and buttons so no login can be
        /// attempted.
        /// </summary>
        private bool CheckLic()
        {
            string Code, Message;
            ForwardProgress fp = new ForwardProgress();
            if (fp.CheckForwardProgress(true, out Code, out Message))
            {
         
                Rlogo.Visibility = System.Windows.Visibility.Collapsed;
                stkLicense.Visibility = System.Windows.Visibility.Collapsed ;
                lblMessage.Visibility = System.Windows.Visibility.Collapsed;
                return true;
            }
            else
            { 
                Logger.ErrorLog("ERRORCODE: " + Code);
                lblMessage.Text = "You have an invalid license for this computer. Please contact DORDARIA Software Services (P) LTD for obtaining a valid license.";
                // Code 7 and code 6 each select their own heading and message. Any other failing
                // code shows only the formatted code under the generic message.
                if (Code == "7")
                {
                    DisplayCode.Text = "INVALID SERVER LICENSE" + Environment.NewLine + fp.GetFormattedCode();
                    lblMessage.Text = "This license is not for server. Please contact DORDARIA Software Services (P) LTD for obtaining server license.";
                }
                else if (Code == "6")
                {
                    DisplayCode.Text = "Please upgrade license" + Environment.NewLine + fp.GetFormattedCode();
                    lblMessage.Text = "You have an expired license for this computer. Please contact DORDARIA Software Services (P) LTD to renew your license.";
                }
                else
                {
                    DisplayCode.Text = fp.GetFormattedCode();
                }
                this.pnlLogin.Visibility = Visibility.Visible;
                pnlProgress.Visibility = Visibility.Collapsed;
                LoginFields.Visibility = Visibility.Hidden;
                LoginButtons.Visibility = Visibility.Hidden;
                return false;
            }
        }

        /// <summary>
        /// Runs after database creation. A failure thrown in worker_DoWork arrives here as e.Error,
        /// and its message replaces the login fields.
        /// </summary>
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.pnlLogin.Visibility = Visibility.Visible;
            pnlProgress.Visibility = Visibility.Collapsed;
            if (e.Error != null)
            {
                Logger.ErrorLog("DB Login", "load", e.Error.Message, e.Error);
                lblMessage.Visibility = Visibility.Visible;
                lblMessage.Text = e.Error.Message;
                LoginFields.Visibility = Visibility.Hidden;
                LoginButtons.Visibility = Visibility.Hidden;
            }
        }

        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The worker passes itself as sender, so the en-US culture is set on this background
            // thread before the folder-name number parsing in the script methods runs.
            if (sender != null)
            {
                string cultureName = "en-US";
                CultureInfo ci = new CultureInfo(cultureName);
                Thread.CurrentThread.CurrentCulture = ci;
            }
            // The database file location comes from the DataBaseFilePath application setting.
            string path = ConfigurationManager.AppSettings["DataBaseFilePath"];
            DBHandler db = new DBHandler();
            Logger.DebugLog("DB Login", "load", "Creating Database");
            // Throwing here skips all the script steps and surfaces the failure through e.Error.
            if (!db.CreateDatabase("DORDARIA2C", path))
            {
                throw new InvalidOperationException("Failed to create database");
            }
            Logger.DebugLog("DB Login", "load", "Database Created Successfully");
            // A new database gets every numbered folder, because the version is 0. InsertScripts2C
            // is not run on this path.
            ExecuteScripts(0);
            InsertScripts(0);
            string Message;
            // The message returned by the license upload is not checked.
            ForwardProgress.UploadLicense(out Message);
        }

        /// <summary>
        /// Runs the SQL in every .BrateLin file from the numbered AppData folders above VersionNO
        /// directly against the database through ExecuteScript, folder by folder in ascending
        /// order.
        /// </summary>
        private void ExecuteScripts(double VersionNO)
        {
            Logger.DebugLog("DB Login", "ExecuteScripts", "Entering ExecuteScripts");
            DBHandler dbHandler = new DBHandler();
            FileInfo[] files;
            string script;
            // The script folder sits beside the project when running from a build output. For
            // example, ...\App\bin\Debug\ becomes ...\App\AppData.
            string path = AppDomain.CurrentDomain.BaseDirectory.Replace("bin\\Debug\\", "");
            path = path.Replace("bin\\Release\\", "");
            path += "AppData";
            double dblversion;
            DirectoryInfo d = new DirectoryInfo(path);
            double scriptcount = 0;
            double successscriptcount = 1, Failedcount = 0;
            foreach (var dir in d.Exists ? d.GetDirectories() : new DirectoryInfo[0])
            {
                if (Double.TryParse(dir.Name.Replace(".", ""), out dblversion) && Convert.ToDouble(dir.Name.Replace(".", "")) > VersionNO)
                {
                    files = dir.GetFiles("*.BrateLin");
                    scriptcount = scriptcount + files.Length;
                }
            }
            if (d.Exists)
            {
                DirectoryInfo[] Dirs;
                Dirs = d.GetDirectories().Where(a => Double.TryParse(a.Name.Replace(".", ""), out dblversion)).OrderBy(a => Convert.ToDouble(a.Name.Replace(".", ""))).ToArray();

                foreach (var dir in Dirs)
                {
                    if (Double.TryParse(dir.Name.Replace(".", ""), out dblversion) && Convert.ToDouble(dir.Name.Replace(".", "")) > VersionNO)
                    {
                        // Only .BrateLin files are run here; the other files in the same folder
                        // are handled by InsertScripts.
                        files = dir.GetFiles("*.BrateLin");
                        int index = 0;
                        while (index < files.Length)
                        {
                            try
                            {
                                script = File.ReadAllText(files[index].FullName);
                                if (script.Length > 0)
                                {
                                    script = script.Replace("GO\r\n", "").Replace("go\r\n", "");
                                    Logger.DebugLog("DB Login", "InsertScripts", "Executing" + dir.Name + ":" + files[index].Name);
                                    string Result;
                                    // The result string is not inspected, so only an exception
                                    // marks a script as failed.
                                    dbHandler.ExecuteScript(0, script, out Result);
                                    Logger.DebugLog("DB Login", "InsertScripts", "Success" + dir.Name + ":" + files[index].Name);
                                    successscriptcount++;
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.ErrorLog("DB Login", "InsertScripts", "Failed" + dir.Name + ":" + files[index].Name + " Message" + ex.Message);
                                Failedcount++;
                            }
                            finally
                            {
                                index++;
                            }
                        }
                    }
                }
            }
            Logger.DebugLog("DB Login", "ExecuteScripts", "Exiting ExecuteScripts");
        }

        /// <summary>
        /// Stores, rather than runs, every non-.BrateLin file from the numbered folders above
        /// VersionNO, passing the folder name, the script text, a per-folder sequence number and a
        /// tag derived from the extension.
        /// </summary>
        private void InsertScripts(double VersionNO)
        {
            Logger.DebugLog("DB Login", "InsertScripts", "Entering InsertScripts");
            DBHandler dbHandler = new DBHandler();
            FileInfo[] files;
            string script;
            string path = AppDomain.CurrentDomain.BaseDirectory.Replace("bin\\Debug\\", "");
            path = path.Replace("bin\\Release\\", "");
            path += "AppData";
            double dblversion;
            DirectoryInfo d = new DirectoryInfo(path);
            double scriptcount = 0;
            double successscriptcount = 1, Failedcount = 0;
            foreach (var dir in d.Exists ? d.GetDirectories() : new DirectoryInfo[0])
            {
                if (Double.TryParse(dir.Name.Replace(".", ""), out dblversion) && Convert.ToDouble(dir.Name.Replace(".", "")) > VersionNO)
                {
                    files = dir.GetFiles("*.RevenUDB");
                    scriptcount = scriptcount + (dir.GetFiles().Length - dir.GetFiles("*.BrateLin").Length);
                }
            }
            if (d.Exists)
            {
                DirectoryInfo[] Dirs;
                Dirs = d.GetDirectories().Where(a => Double.TryParse(a.Name.Replace(".", ""), out dblversion)).OrderBy(a => Convert.ToDouble(a.Name.Replace(".", ""))).ToArray();
                
                foreach (var dir in Dirs)
                {
                    if (Double.TryParse(dir.Name.Replace(".", ""), out dblversion) && Convert.ToDouble(dir.Name.Replace(".", "")) > VersionNO)
                    {
                        files = dir.GetFiles();
                        // ScriptCount restarts at 0 for each folder, so the sequence sent to
                        // SetScript is numbered within its folder.
                        int index = 0, ScriptCount = 0;
                        while (index < files.Length)
                        {
                            try
                            {
                                if (String.Compare(files[index].Extension, ".BrateLin", true) == 0)
                                { continue; }
                                script = File.ReadAllText(files[index].FullName);

                                if (script.Length > 0)
                                {
                                    script = script.Replace("GO\r\n", "").Replace("go\r\n", "");
                                    System.Collections.ArrayList ScriptDetails = new System.Collections.ArrayList();
                                    // Six positional values consumed by SetScript. The leading 0
                                    // distinguishes this call from the 1 and 2 sent by
                                    // InsertScripts2C.
                                    ScriptDetails.Add(0);
                                    ScriptDetails.Add(dir.Name);
                                    ScriptDetails.Add(script);
                                    ScriptDetails.Add(++ScriptCount);
                                    // Tagging follows the same rule as in TestInsertScripts:
                                    // .REVENUDB gives BASE, and any other extension is cut to its
                                    // middle characters.
                                    ScriptDetails.Add(String.Compare(files[index].Extension, ".REVENUDB", true) == 0 ? "BASE" : files[index].Extension.Substring(1, files[index].Extension.Length - 3));
                                    ScriptDetails.Add(1);
                                    Logger.DebugLog("DB Login", "InsertScripts", "Executing" + dir.Name + ":" + files[index].Name);
                                    long Result;
                                    dbHandler.SetScript(0, ScriptDetails, out Result);
                                    Logger.DebugLog("DB Login", "InsertScripts", "Success" + dir.Name + ":" + files[index].Name);
                                    successscriptcount++;
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.ErrorLog("DB Login", "InsertScripts", "Failed" + dir.Name + ":" + files[index].Name + " Message" + ex.Message);
                                Failedcount++;
                            }
                            finally
                            {
                                index++;
                            }
                        }
                    }
                }
            }
            Logger.DebugLog("DB Login", "InsertScripts", "Exiting InsertScripts");
        }

        /// <summary>
        /// Stores the .BrateLin scripts from the folders above VersionNO under the BASE tag. If at
        /// least one script was stored, it then sends a final record naming the logged-in user.
        /// </summary>
        private void InsertScripts2C(double VersionNO)
        {

            Logger.DebugLog("DB Login", "InsertScripts2C", "Entering InsertScripts2C");
            DBHandler dbHandler = new DBHandler();
            FileInfo[] files;
            string script;
            string path = AppDomain.CurrentDomain.BaseDirectory.Replace("bin\\Debug\\", "");
            path = path.Replace("bin\\Release\\", "");
            path += "AppData";
            double dblversion;
            DirectoryInfo d = new DirectoryInfo(path);
            double scriptcount = 0;
            // The counter starts at 0 here, so the final user record is sent only if at least one
            // SetScript call succeeded.
            double successscriptcount = 0, Failedcount = 0;
            foreach (var dir in d.Exists ? d.GetDirectories() : new DirectoryInfo[0])
            {
                if (Double.TryParse(dir.Name.Replace(".", ""), out dblversion) && Convert.ToDouble(dir.Name.Replace(".", "")) > VersionNO)
                {
                    files = dir.GetFiles("*.BrateLin");
                    scriptcount = scriptcount + files.Length;
                }
            }
            // A zero count skips everything, including when AppData does not exist; the later
            // GetDirectories call is reached only when the folder was found.
            if (scriptcount > 0)
            {
                DirectoryInfo[] Dirs;
                Dirs = d.GetDirectories().Where(a => Double.TryParse(a.Name.Replace(".", ""), out dblversion)).OrderBy(a => Convert.ToDouble(a.Name.Replace(".", ""))).ToArray();
                
                foreach (var dir in Dirs)
                {
                    if (Double.TryParse(dir.Name.Replace(".", ""), out dblversion) && Convert.ToDouble(dir.Name.Replace(".", "")) > VersionNO)
                    {
                        files = dir.GetFiles("*.BrateLin");
                        int index = 0, ScriptCount = 0;
                        while (index < files.Length)
                        {
                            try
                            {
                                script = File.ReadAllText(files[index].FullName);

                                if (script.Length > 0)
                                {
                                    script = script.Replace("GO\r\n", "").Replace("go\r\n", "");
                                    System.Collections.ArrayList ScriptDetails = new System.Collections.ArrayList();
                                    // The leading 1 marks these rows, unlike the 0 used by
                                    // InsertScripts and the 2 used by the closing call below.
                                    ScriptDetails.Add(1);
                                    ScriptDetails.Add(dir.Name);
                                    ScriptDetails.Add(script);
                                    ScriptDetails.Add(++ScriptCount);
                                    ScriptDetails.Add("BASE");
                                    ScriptDetails.Add(1);
                                    Logger.DebugLog("DB Login", "InsertScripts2C", "Executing" + dir.Name + ":" + files[index].Name);
                                    long Result;
                                    dbHandler.SetScript(0, ScriptDetails, out Result);
                                    Logger.DebugLog("DB Login", "InsertScripts2C", "Success" + dir.Name + ":" + files[index].Name);
                                    successscriptcount++;
                                }

                            }
                            catch (Exception ex)
                            {
                                Logger.ErrorLog("DB Login", "InsertScripts2C", "Failed" + dir.Name + ":" + files[index].Name + " Message" + ex.Message);
                                Failedcount++;
                            }
                            finally
                            {
                                index++;
                            }
                        }
                    }
                }
                if (successscriptcount > 0)
                {
                    // Closing record: a leading 2, an empty folder name, the user name in the
                    // script slot, sequence 0, the BASE tag and 1. It reads txtUsername, so it
                    // must run on the UI thread, as it does from CheckLogin.
                    ArrayList user = new ArrayList();
                    user.Add((int)2);
                    user.Add("");
                    user.Add(txtUsername.Text);
                    user.Add(0);
                    user.Add("BASE");
                    user.Add(1);
                    long Result;
                    dbHandler.SetScript(0, user, out Result);
                }
            }
            Logger.DebugLog("DB Login", "InsertScripts2C", "Exiting InsertScripts2C");
        }

        /// <summary>
        /// Copies the displayed license code to the clipboard so it can be pasted when requesting a
        /// license.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(DisplayCode.Text);
        }
    }
}
