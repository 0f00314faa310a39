/*
 * Backs up one company's database with T-SQL BACKUP DATABASE commands into a folder the user
 * picks, and can also back up the shared DORDARIA2C database and zip an attachments folder. The
 * constructor fills the company and format lists and restores the last used settings from
 * BackupTemp.xml. Ok_Click validates the form, copies the control values into fields, saves them
 * back to that file and starts a BackgroundWorker. GetBackup runs on the worker thread and reads
 * only those fields, then builds a single result text in ErrMsg. The completion handler runs back
 * on the UI thread, shows that text and brings the form back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Shapes;
using DORDARIA.COMMON;
using DORDARIA.MODEL;
using System.IO;
using System.Threading;
using System.Globalization;
using System.Xml;
using System.Security.Cryptography;

namespace DORDARIA.DB
{
    /// <summary>
    /// Interaction logic for Backup.xaml
    /// </summary>
    public partial class Backup : Window
    {
        /// <summary>
        /// Owner window: its CompanyListdt supplies the company list, and it is shown again when
        /// this window closes or is cancelled.
        /// </summary>
        private AdminOptions oParent;
        Administration objAdministration = new Administration();
        /// <summary>
        /// Written by GetBackup on the worker thread and read by
        /// backgroundWorker1_RunWorkerCompleted. It holds error text, success lines, or both, one
        /// per line.
        /// </summary>
        string ErrMsg = "";
        /// <summary>
        /// FName, Loc and Pascode are snapshots of the form taken in Ok_Click. Loc has no trailing
        /// backslash, so paths are built by appending a backslash and a name.
        /// </summary>
        string FName = "", Loc = "", Pascode="";
        string _lblMsg;
        string AttachmentsPath = "";
        string _formatText;
        BackgroundWorker backgroundWorker1;
        /// <summary>
        /// Stays -1 until Ok_Click converts the chosen company's DBIndex into it.
        /// </summary>
        int CSelected = -1;
        /// <summary>
        /// Holds "1" for Zip, "2" for Bak or "3" for Compressed Bak, matching the values of the
        /// format list.
        /// </summary>
        string formatSelected = "";
        bool IsEn, IsDORDARIA2CBackup, IsAttachmentBackup;

        public Backup(AdminOptions obj)
        {
            this.oParent = obj;
            InitializeComponent();
            List<ComboBoxItems> itmsSource = new List<ComboBoxItems>();

            // Each company row becomes one item that shows Name and carries DBIndex as its value.
            // The first item is preselected, and a saved Company setting can override it below.
            foreach (DataRow dr in oParent.CompanyListdt.Rows)
            {
                itmsSource.Add(new ComboBoxItems(dr["Name"].ToString(), dr["DBIndex"].ToString()));
            }

            this.Company.ItemsSource = itmsSource;
            if (itmsSource.Count > 0)
            {
                this.Company.SelectedValue = itmsSource[0].Value;
            }

            List<ComboBoxItems> itmsSourceFormat = new List<ComboBoxItems>();
            // These values are the ones GetBackup tests in formatSelected, so the list and that
            // code must change together.
            itmsSourceFormat.Add(new ComboBoxItems("Zip", "1"));
            itmsSourceFormat.Add(new ComboBoxItems("Bak", "2"));
            itmsSourceFormat.Add(new ComboBoxItems("Compressed Bak", "3"));
            this.format.ItemsSource = itmsSourceFormat;
            this.format.SelectedValue = "1";

            System.Xml.XmlDocument xmlDoc;
            // The relative path resolves against the process's current directory. The file holds
            // the settings Ok_Click saved on the previous run.
            if (System.IO.File.Exists("BackupTemp.xml"))
            {
                try
                {

                    xmlDoc = new System.Xml.XmlDocument();

                    xmlDoc.Load("BackupTemp.xml");

                    // Elements may come in any order, and names not listed here are ignored.
                    foreach (System.Xml.XmlNode xNod in xmlDoc.DocumentElement.ChildNodes)
                    {
                        if (xNod.Name == "Company")
                        {
                            this.Company.SelectedValue = xNod.InnerText;
                        }
                        else if (xNod.Name == "Location")
                        {
                            this.Location.Text = xNod.InnerText;
                        }
                        else if (xNod.Name == "format")
                        {
                            this.format.SelectedValue = xNod.InnerText;
                        }
                        else if (xNod.Name == "Encrypt")
                        {
                            this.IsEncrypt.IsChecked = (xNod.InnerText == "1" ? true : false);
                        }
                        else if (xNod.Name == "Pascode")
                        {
                            // The saved passcode is protected text, and UnprotectPasscode turns it
                            // back into the plain passcode.
                            this.PassCode.Password = UnprotectPasscode(xNod.InnerText);
                        }else if (xNod.Name == "DORDARIA2CBackup")
                        {
                            this.chkDORDARIA2CBackup.IsChecked = (xNod.InnerText == "1" ? true : false);
                        }
                        else if (xNod.Name == "AttachmentBackup")
                        {
                            this.chkImageBackup.IsChecked = (xNod.InnerText == "1" ? true : false);
                        }
                        else if (xNod.Name == "AttachmentPath")
                        {
                            this.txtAttachmentsPath.Text = xNod.InnerText;
                        }
                        
                    
                    }
                }
                catch { }
                // Brings the passcode box and attachments panel in line with the restored
                // checkboxes. These calls still run when loading failed part-way, because the
                // empty catch swallows any error and keeps whatever was set before it. Passing
                // nulls works because neither handler reads its arguments.
                IsEncrypt_Checked(null, null);
                chkImageBackup_Checked(null, null);
                
            }
        }
        /// <summary>
        /// The setter stores only a value that differs from the current one and raises no change
        /// notification.
        /// </summary>
        public string lblMsg
        {
            get
            {
                return _lblMsg;
            }

            set
            {
                if (value != _lblMsg)
                {
                    _lblMsg = value;
                }
            }
        }

        public string formatText
        {
            get
            {
                return _formatText;
            }

            set
            {
                if (value != _formatText)
                {
                    _formatText = value;
                }
            }
        }

       
        /// <summary>
        /// Both browse buttons share this handler. The sender decides whether the chosen folder
        /// goes to the attachments path or to the backup location.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            lblMessage.Text = string.Empty;
            FolderBrowserDialog fBrowseDIalog = new FolderBrowserDialog();
            if (System.Windows.Forms.DialogResult.OK == fBrowseDIalog.ShowDialog())
            {
                
                try
                {
                    if (sender == btnAttachBrowse)
                    {
                        this.txtAttachmentsPath.Text = fBrowseDIalog.SelectedPath;
                    }
                    else
                    {
                        this.Location.Text = fBrowseDIalog.SelectedPath;
                    }
                    
                }
                catch (Exception ex)
                {
                    lblMessage.Text = ex.Message;
                }
            }
        }
        /// <summary>
        /// The sender is the worker itself, so the worker thread's culture is set to en-US before
        /// GetBackup runs.
        /// </summary>
        void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            if (sender != null)
            {
                string language = "en-US";
                CultureInfo culture = new CultureInfo(language);
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }

            GetBackup();
        }
        /// <summary>
        /// BackgroundWorker raises this on the UI thread, so it can update controls. An exception
        /// thrown out of DoWork shows in place of ErrMsg.
        /// </summary>
        void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                lblMessage.Text = ErrMsg;
            }
            else
            {
                lblMessage.Text = e.Error.Message;
            }
            gridContent.Visibility = Visibility.Visible;
            this.Progress.Visibility = Visibility.Collapsed;
        }
        #region "OK Cancel"

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            lblMessage.Text = string.Empty;

            // Checks run in order, and the first failure puts its message in the label and stops.
            // Nothing is saved and no backup starts until every check passes.
            if (this.Company.SelectedValue == null || Object.Equals(Company.SelectedValue, ""))
            {
                lblMessage.Text = "Select Company"; 
                return;
            }

            if (this.Location.Text.Trim().Length == 0)
            {
                lblMessage.Text = "Select Location";
                return;
            }
            if (this.FileName.Text.Trim().Length == 0)
            {
                lblMessage.Text = "Enter File Name";
                return;
            }
            if (((ComboBoxItems)this.format.SelectionBoxItem).Value == null)
            {
                lblMessage.Text = "Select file format";
                return;
            }
            if (Convert.ToBoolean(IsEncrypt.IsChecked))
            {
                if (PassCode == null || PassCode.Password.ToString().Length == 0)
                {
                    lblMessage.Text = "Enter Passcode";
                    return;
                }
            }
            // The attachments folder must already exist, and focus moves to its box so the user
            // can correct it.
            if (this.chkImageBackup.IsChecked.Value)
            {
                if (String.IsNullOrWhiteSpace(this.txtAttachmentsPath.Text))
                {
                    lblMessage.Text = "Enter Attachments Folder Path";
                    this.txtAttachmentsPath.Focus();
                    return;
                }
                if (!System.IO.Directory.Exists(this.txtAttachmentsPath.Text))
                {
                    lblMessage.Text = "Attachments Folder Path Does Not Exist";
                    this.txtAttachmentsPath.Focus();
                    return;
                }
            }
            lblMessage.Text = string.Empty;

            // GetBackup runs on the worker thread and WPF controls can only be read on their own
            // thread, so every input is copied into fields here first.
            FName = this.FileName.Text;
            Loc = this.Location.Text;
            // Trailing backslashes are removed so the paths built later have a single separator.
            // For example, C:\Bk\ becomes C:\Bk and the backup file becomes C:\Bk\Jan\Jan.Bak.
            Loc = Loc.TrimEnd(new[] {'\\'});

            Pascode = PassCode.Password;
            // The DBIndex string becomes the database suffix, so "3" gives CSelected 3 and the
            // database DORDARIA2C3.
            CSelected = Convert.ToInt32(this.Company.SelectedValue);
            IsEn = Convert.ToBoolean(IsEncrypt.IsChecked);
            formatSelected = ((ComboBoxItems)this.format.SelectionBoxItem).Value;
            IsDORDARIA2CBackup = Convert.ToBoolean(this.chkDORDARIA2CBackup.IsChecked);
            IsAttachmentBackup = Convert.ToBoolean(this.chkImageBackup.IsChecked);
            AttachmentsPath = this.txtAttachmentsPath.Text;
            gridContent.Visibility = Visibility.Hidden;

            this.Progress.Visibility = Visibility.Visible;
            // An indeterminate bar shows only motion, so the range and value set here do not
            // affect what is drawn.
            testProgress.IsIndeterminate = true;
            testProgress.Maximum = 32767;
            testProgress.Minimum = 0;
            testProgress.Value = 0;

            StringBuilder sbData = new StringBuilder();
            // Element names must match the ones the constructor reads. Paths go through
            // Util.EncodeXML, and the passcode is protected before it is stored.
            sbData.Append("<XML>");
            if (Company.SelectedValue != null)
            {
                sbData.Append("<Company>").Append(Company.SelectedValue.ToString()).Append("</Company>");
            }
            sbData.Append("<Location>").Append(Util.EncodeXML(Loc)).Append("</Location>");
            sbData.Append("<format>").Append(((ComboBoxItems)this.format.SelectionBoxItem).Value).Append("</format>");
            sbData.Append("<Encrypt>").Append(IsEn ? "1" : "0").Append("</Encrypt>");
            sbData.Append("<Pascode>").Append(Util.EncodeXML(ProtectPasscode(Pascode))).Append("</Pascode>");
            sbData.Append("<DORDARIA2CBackup>").Append(IsDORDARIA2CBackup ? "1" : "0").Append("</DORDARIA2CBackup>");
            sbData.Append("<AttachmentBackup>").Append(IsAttachmentBackup ? "1" : "0").Append("</AttachmentBackup>");
            sbData.Append("<AttachmentPath>").Append(Util.EncodeXML(AttachmentsPath)).Append("</AttachmentPath>");
            sbData.Append("</XML>");


            // The settings file is overwritten before the worker starts, so the choices are kept
            // even if the backup then fails.
            File.WriteAllText("BackupTemp.xml", sbData.ToString());
            backgroundWorker1 = new BackgroundWorker();
            backgroundWorker1.DoWork += new DoWorkEventHandler(backgroundWorker1_DoWork);
            backgroundWorker1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker1_RunWorkerCompleted);
            backgroundWorker1.RunWorkerAsync();
        }
        /// <summary>
        /// Runs on the worker thread. It backs up the company database and, if chosen, DORDARIA2C,
        /// each with its own error string. For the Zip format it zips each backup folder and
        /// deletes the folder. It zips the attachments when asked and puts all results into ErrMsg.
        /// </summary>
        private void GetBackup()
        {
            ErrMsg = string.Empty;
            string ErrMsgDORDARIA2C = string.Empty;
            try
            {
                // Records the backup location in BKUP.dat. If the write fails, the error goes to
                // ErrMsg, but the backup below is still tried.
                System.IO.File.WriteAllText("BKUP.dat", Loc);
            }
            catch (Exception ex)
            {
                ErrMsg = ex.Message;
            }
            try
            {
                System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(Loc);
                string sLoc = string.Empty;
                string sLocDORDARIA2C = string.Empty;

                string sFName2 = FName + "_DORDARIA2C";
                // Zip format writes into a subfolder that is zipped later. With Loc C:\Bk and
                // FName Jan, the backup goes to C:\Bk\Jan\Jan.Bak, and the DORDARIA2C backup to
                // C:\Bk\Jan_DORDARIA2C\Jan_DORDARIA2C.Bak.
                if (formatSelected == "1")
                {
                    di.CreateSubdirectory(FName);
                    sLoc = Loc + "\\" + FName + "\\" + FName + ".Bak";
                    if (IsDORDARIA2CBackup)
                    {
                        di.CreateSubdirectory(sFName2);
                        sLocDORDARIA2C = Loc + "\\" + sFName2 + "\\" + sFName2 + ".Bak";
                    }
                }
                else
                {
                    // Bak and Compressed Bak write straight into the location, for example
                    // C:\Bk\Jan.Bak, with no subfolder and no zip.
                    sLoc = Loc + "\\" + FName + ".Bak";
                    if (IsDORDARIA2CBackup)
                    {
                        sLocDORDARIA2C = Loc + "\\" + sFName2 + ".Bak";
                    }
                }

                // The database name is DORDARIA2C followed by the company's DBIndex, and single quotes
                // in the path are doubled so the path stays inside the T-SQL string literal. For
                // example, with CSelected 3, Loc C:\Bk and FName Jan, the command is BACKUP
                // DATABASE DORDARIA2C3 TO DISK = 'C:\Bk\Jan\Jan.Bak' WITH FORMAT. WITH FORMAT
                // overwrites any existing backup media at that path instead of appending to it.
                String sqlCmd = "BACKUP DATABASE DORDARIA2C" + CSelected + " TO DISK = '" + sLoc.Replace("'", "''") + "' WITH FORMAT";
                // Only Compressed Bak adds the COMPRESSION option to the WITH clause.
                if (formatSelected == "3")
                {
                    sqlCmd = sqlCmd + ",COMPRESSION";
                }
                objAdministration.ExecuteScript(sqlCmd, CSelected, ref ErrMsg);

                if (IsDORDARIA2CBackup)
                {
                    // The shared database is always named DORDARIA2C with no index. It gets its own
                    // error string, so its failure does not block the company backup's zip step.
                    sqlCmd = "BACKUP DATABASE DORDARIA2C TO DISK = '" + sLocDORDARIA2C.Replace("'", "''") + "' WITH FORMAT";
                    if (formatSelected == "3")
                    {
                        sqlCmd = sqlCmd + ",COMPRESSION";
                    }
                    objAdministration.ExecuteScript(sqlCmd, CSelected, ref ErrMsgDORDARIA2C);
                }
                try
                {
                    // The zip and success text for the company run only when the company backup
                    // left ErrMsg empty. Otherwise its error text stays and the later lines are
                    // appended to it.
                    if (ErrMsg == string.Empty)
                    {
                        if (formatSelected == "1")
                        {
                            // Cleared so that only the zip call's own error decides whether the
                            // folder is deleted.
                            ErrMsg = "";
                            ZipUtil zu = new ZipUtil();
                            if (IsEn)
                            {
                                // The backup folder C:\Bk\Jan becomes C:\Bk\Jan.zip, encrypted
                                // with the passcode when encryption is on.
                                zu.ZipAndEncrypt(Loc + "\\" + FName, Loc + "\\" + FName + ".zip", Pascode, ref ErrMsg);
                            }
                            else
                            {
                                zu.ZipOnly(Loc + "\\" + FName, Loc + "\\" + FName + ".zip", ref ErrMsg);
                            }
                            // The folder holding the .Bak is deleted only once the zip is made.
                            if (ErrMsg == string.Empty)
                            {
                                di = new System.IO.DirectoryInfo(Loc + "\\" + FName);
                                di.Delete(true);
                            }
                        }

                        if (formatSelected == "1")
                        {
                            // ErrMsg carries both errors and the success text. It is shown as-is
                            // in the red label when the worker completes; a zip error stays.
                            if (ErrMsg == string.Empty)
                            {
                                ErrMsg = " Backup completed @ " + Loc + "\\" + FName + ".zip ";
                            }
                        }
                        else
                        {
                            // Bak and Compressed Bak have no zip step, so success is reported as
                            // soon as the BACKUP command gives no error.
                            ErrMsg = " Backup completed @ " + Loc + "\\" + FName + ".bak ";
                        }
                    }
                    // The DORDARIA2C result is appended after the company result, one line each.
                    if (IsDORDARIA2CBackup && ErrMsgDORDARIA2C == string.Empty)
                    {
                        if (formatSelected == "1")
                        {
                            ErrMsgDORDARIA2C = "";
                            ZipUtil zu = new ZipUtil();
                            if (IsEn)
                            {
                                zu.ZipAndEncrypt(Loc + "\\" + sFName2, Loc + "\\" + sFName2 + ".zip", Pascode, ref ErrMsgDORDARIA2C);
                            }
                            else
                            {
                                zu.ZipOnly(Loc + "\\" + sFName2, Loc + "\\" + sFName2 + ".zip", ref ErrMsgDORDARIA2C);
                            }
                            if (ErrMsgDORDARIA2C == string.Empty)
                            {
                                di = new System.IO.DirectoryInfo(Loc + "\\" + sFName2);
                                di.Delete(true);
                            }
                        }

                        if (formatSelected == "1")
                        {
                            if (ErrMsgDORDARIA2C == string.Empty)
                            {
                                ErrMsg += System.Environment.NewLine + "DORDARIA2C Backup completed @ " + Loc + "\\" + sFName2 + ".zip ";
                            }
                        }
                        else
                        {
                            ErrMsg += System.Environment.NewLine + "DORDARIA2C Backup completed @ " + Loc + "\\" + sFName2 + ".bak ";
                        }
                    }
                    // A failed backup or zip of DORDARIA2C is shown on its own line.
                    if (IsDORDARIA2CBackup && ErrMsgDORDARIA2C != string.Empty)
                    {
                        ErrMsg += System.Environment.NewLine + "DORDARIA2C Error : " + ErrMsgDORDARIA2C;
                    }
                    // The attachments zip runs whatever the database results were. It writes, for
                    // example, C:\Bk\Jan_Attachments.zip and always adds its own result line.
                    if (IsAttachmentBackup)
                    {
                        string ErrMsgAt = "";
                        ZipUtil zu = new ZipUtil();
                        if (IsEn)
                        {
                            zu.ZipAndEncrypt(this.AttachmentsPath, Loc + "\\" + FName + "_Attachments.zip", Pascode, ref ErrMsgAt);
                        }
                        else
                        {
                            zu.ZipOnly(this.AttachmentsPath, Loc + "\\" + FName + "_Attachments.zip", ref ErrMsgAt);
                        }
                        if (ErrMsgAt == string.Empty)
                        {
                            ErrMsg += System.Environment.NewLine + "Attachments Backup completed @ " + Loc + "\\" + FName + "_Attachments.zip ";
                        }
                        else
                        {
                            ErrMsg += System.Environment.NewLine + "Attachments Error : " + ErrMsgAt;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception while zipping or deleting replaces the whole message, including
                    // any lines already built.
                    ErrMsg = ex.Message;
                }
            }
            catch (Exception ex)
            {
                // Catches exceptions from creating the subfolders or from running the backup
                // commands. Like the inner catch, it replaces ErrMsg.
                ErrMsg = ex.Message;
            }
        }
        #region "Button Event Handlers..."

        /// <summary>
        /// The parent is shown again however this window closes, including the title-bar close
        /// button.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            oParent.Show();
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            oParent.Show();
        }
        /// <summary>
        /// Also called from the constructor with null arguments after saved settings are loaded.
        /// </summary>
        private void IsEncrypt_Checked(object sender, RoutedEventArgs e)
        {
            if (IsEncrypt.IsChecked.Value)
            {
                PassCode.IsEnabled = true;
            }
            else
            {
                PassCode.IsEnabled = false;
            }
        }
        /// <summary>
        /// Enables or disables the whole attachments panel to match the checkbox. The constructor
        /// also calls it with nulls.
        /// </summary>
        private void chkImageBackup_Checked(object sender, RoutedEventArgs e)
        {
            pnlAttachments.IsEnabled = chkImageBackup.IsChecked.Value;
        }
        /// <summary>
        /// Encrypts the passcode with Windows DPAPI for the current user, so only the same Windows
        /// user can recover it. The bytes are stored as Base64 so they fit in XML text. A null or
        /// empty passcode is returned unchanged.
        /// </summary>
        private static string ProtectPasscode(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }
        /// <summary>
        /// Reverses ProtectPasscode. If the text is not valid Base64 or cannot be decrypted for
        /// this user, it is returned unchanged and used as the passcode itself. A null or empty
        /// value is also returned as is.
        /// </summary>
        private static string UnprotectPasscode(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            try
            {
                byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch (FormatException)
            {
                return value;
            }
            catch (CryptographicException)
            {
                return value;
            }
        }
        #endregion
        #endregion

    }
}
