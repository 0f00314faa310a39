/*
 * Restores a company database from a .zip or .bak backup picked from a folder. Choosing or typing
 * a folder lists its backups. The OK button validates the form, copies the choices into fields and
 * starts a BackgroundWorker whose DoWork runs RestoreData off the UI thread. RestoreData unzips
 * the archive if needed, retrying with the passcode when the archive reports a bad password.
 * RestoreDB then either targets the selected company's database or creates a new database and
 * company record, runs a RESTORE, and syncs version and users into the central DORDARIA2C
 * registry. Failures come back through ErrMsg, which the completion handler shows before
 * refreshing the parent's company list.
 */
using System;
using System.Windows;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using DORDARIA.COMMON;
using System.Windows.Controls;
using DORDARIA.MODEL;
using DORDARIA.DBHandler;
using DORDARIA.VAT;

using System.Globalization;
using System.Configuration;
using System.IO;

using System.Windows.Forms;
using System.ComponentModel;

namespace DORDARIA.DB
{
    public partial class Restore : Window
    {
        /// <summary>
        /// The AdminOptions window that opened this one. It supplies the company table, user name
        /// and user ID, is shown again on cancel, and is rebound after a successful restore.
        /// </summary>
        AdminOptions oParent = null;
        
        #region Declarations

        private bool _ProgressVisibility = false;

        /// <summary>
        /// isnew, nfilename, decrypt, Loc, Pascode and CSelected are copied from the controls by
        /// Ok_Click before the worker starts, and RestoreData and RestoreDB read these fields
        /// rather than the controls.
        /// </summary>
        bool isnew;
        string nfilename;
        bool decrypt;
        BackgroundWorker backgroundWorker1;
        DORDARIA.MODEL.Administration objAdministration = new DORDARIA.MODEL.Administration();

        /// <summary>
        /// RestoreData clears this at its start and the first failing step stores its message here.
        /// Empty after the worker finishes means the restore succeeded.
        /// </summary>
        string ErrMsg = "";
        string Loc = "";
        string Pascode = "";
        /// <summary>
        /// Stays -1 until Ok_Click parses the selected company's DBIndex into it; RestoreDB only
        /// reads it when isnew is false.
        /// </summary>
        int CSelected = -1;
        /// <summary>
        /// Holds the file name parsed from the selected list row; RestoreData trims it and joins it
        /// to Loc.
        /// </summary>
        string SelectedFileName = string.Empty;

        public bool ProgressVisibility
        {
            get
            {
                return _ProgressVisibility;
            }
            set
            {
                if (value == _ProgressVisibility)
                    return;
                _ProgressVisibility = value;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Fills the company combo with Name/DBIndex pairs from the parent's table, so
        /// SelectedValue later yields a DBIndex. The two checkbox handlers are called with null
        /// arguments so that NewFileName and PassCode start enabled or disabled to match their
        /// checkboxes.
        /// </summary>
        public Restore(AdminOptions obj)
        {
            InitializeComponent();
            DORDARIA.COMMON.Logger.InfoLog("Restore::Entering Restore");
            oParent = obj;
            List<ComboBoxItems> lst = new List<ComboBoxItems>();
            foreach (DataRow dr in oParent.CompanyListdt.Rows)
            {
                lst.Add(new ComboBoxItems(dr["Name"].ToString(), dr["DBIndex"].ToString()));
            }
            this.Company.ItemsSource = lst;
            ProgressVisibility = false;
            IsNewCompany_Checked(null, null);
            IsDecrypt_Checked(null, null);
            DORDARIA.COMMON.Logger.InfoLog("Restore::Exiting Restore");
        }

        #endregion

        #region Events

        #region Browse

        /// <summary>
        /// Lets a typed path be listed without using Browse; a blank box leaves the list as it is.
        /// </summary>
        private void Location_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Location.Text.Trim() != "")
                LoadBackupFiles();
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            this.DisplayMessage.Text = "";
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                if (System.Windows.Forms.DialogResult.OK == dialog.ShowDialog())
                {
                    this.Location.Text = dialog.SelectedPath;
                    LoadBackupFiles();
                }
            }
        }

        /// <summary>
        /// Shows the folder's .zip files first, then its .bak files, one row per file. Size is
        /// whole megabytes by integer division by 1048576, so a 5,500,000-byte file shows "5 MB"
        /// and anything under 1 MB shows "0 MB". Any exception, such as a missing folder or bad
        /// path, empties the list and shows the message.
        /// </summary>
        private void LoadBackupFiles()
        {
            try
            {
                List<object> ltemp = new List<object>();
                DirectoryInfo dirInfo = new DirectoryInfo(this.Location.Text);
                FileInfo[] files = dirInfo.GetFiles("*.zip");
                for (int i = 0; i < files.Length; i++)
                {
                    // Ok_Click recovers the file name by parsing this object's ToString, which
                    // relies on Filename being the first property and Size the second, so keep
                    // that order.
                    ltemp.Add(new
                        {
                            Filename = files[i].Name,
                            Size = (files[i].Length / (long)(1 << 20)).ToString() + " MB",
                            Date = Convert.ToDateTime(files[i].CreationTime).ToString("dd-MMM-yyyy hh:mm")
                        });
                }

                // bak files are listed as well
                FileInfo[] files2 = dirInfo.GetFiles("*.bak");
                if (files2.Length > 0)
                {
                    for (int i = 0; i < files2.Length; i++)
                    {
                        ltemp.Add(new
                        {
                            Filename = files2[i].Name,
                            Size = (files2[i].Length / (long)(1 << 20)).ToString() + " MB",
                            Date = Convert.ToDateTime(files2[i].CreationTime).ToString("dd-MMM-yyyy hh:mm")
                        });
                    }
                }
                this.list.ItemsSource = ltemp;

            }
            catch (Exception ex)
            {
                this.list.ItemsSource = null;
                this.DisplayMessage.Text = ex.Message;
            }
        }
        #endregion

        #region Cancel

        /// <summary>
        /// Closes this window and shows the parent again without changing anything.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            oParent.Show();
        }

        #endregion

        #region Restore

        /// <summary>
        /// Checks, in order, the new-company name, the company selection, the location, the
        /// passcode and the selected backup. Each check that fails writes a message and returns
        /// before the worker is created. When all pass, it hides the form behind an indeterminate
        /// progress bar and runs the restore in the background.
        /// </summary>
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            this.DisplayMessage.Text = "";

            if (Convert.ToBoolean(this.IsNewCompany.IsChecked) == true && this.NewFileName != null && this.NewFileName.Text.Trim().Length == 0)
            {
                this.DisplayMessage.Text = "Enter File Name";
                return;
            }
            this.isnew = Convert.ToBoolean(this.IsNewCompany.IsChecked);
            this.nfilename = this.NewFileName.Text.Trim();

            if (!isnew)
            {
                if (this.Company.SelectedValue == null || this.Company.SelectedValue.ToString() == "")
                {
                    this.DisplayMessage.Text = "Select Company";
                    return;
                }

                this.CSelected = Convert.ToInt32(this.Company.SelectedValue);

            }

            ProgressVisibility = true;

            if (this.Location == null || this.Location.Text.Trim().Length == 0)
            {
                this.DisplayMessage.Text = "Select Location";
                return;
            }
            this.Loc = this.Location.Text.Trim();

            // The passcode is required only when the checkbox is ticked. Otherwise Pascode is
            // emptied, which RestoreData reads as having no passcode for an encrypted archive.
            if (Convert.ToBoolean(this.IsDecrypt.IsChecked))
            {
                this.decrypt = Convert.ToBoolean(this.IsDecrypt.IsChecked);
                if (this.PassCode == null || this.PassCode.Password.Length == 0)
                {
                    this.DisplayMessage.Text = "Enter Passcode";
                    return;
                }
                this.Pascode = this.PassCode.Password;
            }
            else
            {
                this.decrypt = false;
                this.Pascode = "";
            }

            if (this.list.SelectedItem == null)
            {
                this.DisplayMessage.Text = "Select any Backup File.";
                return;
            }
            String Temp = string.Empty;
            // Temp ends up as the ToString of the list item that is the selected one.
            for (int i = 0; i < this.list.Items.Count; i++)
            {
                if (this.list.SelectedItem == this.list.Items[i])
                {
                    Temp = list.Items[i].ToString();
                }
            }
            String SFilename = string.Empty;
            if (Temp.Length > 0)
            {
                // Each row is an anonymous object, so its ToString() is "{ Filename = x, Size =
                // ..., Date = ... }". The name is the text between the first '=' and the last
                // ", Size = ", and it keeps a leading space that the Trim() in RestoreData removes.
                int start = Temp.IndexOf('=') + 1;
                SFilename = Temp.Substring(start, Temp.LastIndexOf(", Size = ") - start);
            }
            SelectedFileName = SFilename;

            this.gridContent.Visibility = System.Windows.Visibility.Hidden;
            this.Progress.Visibility = System.Windows.Visibility.Visible;
            testProgress.IsIndeterminate = true;
            testProgress.Maximum = 32767;
            testProgress.Minimum = 0;
            testProgress.Value = 0;

            // A new worker is made on each click. DoWork runs on a thread-pool thread, while
            // RunWorkerCompleted is raised back on the UI thread, where the controls can be
            // updated.
            backgroundWorker1 = new BackgroundWorker();
            backgroundWorker1.DoWork += new DoWorkEventHandler(backgroundWorker1_DoWork);
            backgroundWorker1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker1_RunWorkerCompleted);
            backgroundWorker1.RunWorkerAsync();

        }

        /// <summary>
        /// The worker's thread gets the en-US culture, so culture-dependent formatting in the
        /// restore, such as the English month in DateTime.Now.ToString("dd/MMM/yyyy"), does not
        /// follow the machine's settings.
        /// </summary>
        void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            if (sender != null)
            {
                string CCode = "en-US";
                CultureInfo ci = new CultureInfo(CCode);
                System.Threading.Thread.CurrentThread.CurrentCulture = ci;
            }
            RestoreData();
        }

        /// <summary>
        /// An exception that escaped DoWork is checked first, then ErrMsg. The success message
        /// names the new file name or the combo's text, depending on the checkbox.
        /// </summary>
        void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.gridContent.Visibility = System.Windows.Visibility.Visible;
            this.Progress.Visibility = System.Windows.Visibility.Collapsed;
            if (e.Error == null)
            {
                if (!String.IsNullOrEmpty(this.ErrMsg))
                {
                    this.DisplayMessage.Text = this.ErrMsg;
                    return;
                }
                if (Convert.ToBoolean(this.IsNewCompany.IsChecked))
                {
                    this.DisplayMessage.Text = "The restore of company '" + this.NewFileName.Text + "' completed successfully.";
                }
                else
                {
                    this.DisplayMessage.Text = "The restore of company '" + this.Company.Text + "' completed successfully.";
                }
            }
            else
            {
                DisplayMessage.Text = e.Error.Message;
                return;
            }

            // This runs only after a successful restore. It reloads user details for the signed-in
            // user, gives table 1 to the parent and rebuilds the combo, so a newly created company
            // can be picked next time.
            ArrayList list = new ArrayList();
            list.Add(oParent.UserName);
            list.Add(1);
            long Totalcnt;
            DataSet ds = new DBHandler.DBHandler().GetUserDetails(0, list, out Totalcnt);
            oParent.BindData(ds.Tables[1]);
            oParent.CompanyListdt = ds.Tables[1];

            List<ComboBoxItems> lst = new List<ComboBoxItems>();
            foreach (DataRow dr in oParent.CompanyListdt.Rows)
            {
                lst.Add(new ComboBoxItems(dr["Name"].ToString(), dr["DBIndex"].ToString()));
            }
            this.Company.ItemsSource = lst;
        }

        #endregion

        #region Other methods

        /// <summary>
        /// Splits the chosen name into a base and an extension, assuming a three-letter extension,
        /// which the listed .zip and .bak files have. For example, "Acme.zip" gives BakFilePath
        /// "Acme" and ext "zip". RestoreDB then reads Loc\Acme.Bak, so an archive must extract a
        /// .Bak with the same base name into the same folder.
        /// </summary>
        void RestoreData()
        {
            #region Variables

            // Get the user selected file name
            // Restore the data into a previous existed Company or new Company

            #endregion

            try
            {
                this.ErrMsg = "";
                string BkpLocation = this.Loc + @"\" + this.SelectedFileName.Trim();
                FileInfo fi = new FileInfo(BkpLocation);
                string BakFilePath = fi.Name.Substring(0, fi.Name.Length - 4);
                string ext = fi.Name.Substring(fi.Name.Length - 3, 3);


                // Both this catch and the outer one store the exception text in ErrMsg, so a throw
                // from unzipping or restoring never reaches the worker's Error property.
                try
                {
                    if (ext.ToLower() == "zip")
                    {
                        //// Unzip the user seleted backup file to temp folder
                        //// Once un zip is done then restore the data into Existed Company or New Company

                        #region Without Passcode

                        string ErrorMsg = "RevenU";
                        ZipUtil objZip = new ZipUtil();
                        // ErrorMsg is passed by reference, and the branches below read whatever
                        // text UnzipOnly leaves in it when it returns false.
                        if (objZip.UnzipOnly(BkpLocation, this.Loc, ref ErrorMsg))
                        {
                            RestoreDB(this.Loc, this.Loc + @"\" + BakFilePath, ext);
                        }

                        #endregion

                        else if (ErrorMsg.Contains("BadPasswordException"))
                        {
                            // An encrypted archive needs the passcode. DecryptAndUnzip's own
                            // message is shown if it fails, and "Enter Passcode" is shown if none
                            // was given.
                            if (this.Pascode != "")
                            {
                                ErrorMsg = "";
                                if (objZip.DecryptAndUnzip(BkpLocation, this.Loc, this.Pascode, ref ErrorMsg))
                                {
                                    RestoreDB(this.Loc, this.Loc + @"\" + BakFilePath, ext);
                                }
                                else
                                {
                                    this.ErrMsg = ErrorMsg;
                                    return;
                                }
                            }
                            else
                            {
                                this.ErrMsg = "Enter Passcode";
                                return;
                            }
                        }
                        else
                        {
                            this.ErrMsg = ErrorMsg;
                            return;
                        }

                    }
                    else
                    {
                        // A .bak file is restored from where it lies, with no extraction step.
                        RestoreDB(this.Loc, this.Loc + @"\" + BakFilePath, ext);
                    }
                }
                catch (Exception ex)
                {
                    this.ErrMsg = ex.Message;
                    return;
                }

            }
            catch (Exception ex)
            {
                this.ErrMsg = ex.Message;
            }
        }

        /// <summary>
        /// This restores the .Bak at BakFilePath into either the selected company database or a
        /// newly created one. Afterwards it syncs the version and users in the central DORDARIA2C
        /// registry.
        /// </summary>
        void RestoreDB(string BkpLocation, string BakFilePath, string ext)
        {


            String dbname = "";
            String newDbName = "";
            String dbIndex = "";
            // Database location is taken from the config file
            string DBLocation = ConfigurationManager.AppSettings["DataBaseFilePath"];
            // Version from the session, used as the new company's version and as the default when
            // the restored database has no ADM_Versions table.
            string SchemaVersion = DORDARIA.COMMON.SessionManager.VersionNo;
            // For an existing company, dbname and dbIndex come from the combo value; for a new
            // one, both come from CreateDatabase.
            if (!isnew)
            {
                // Company databases are named from their DBIndex, so index 7 becomes DORDARIA2C7.
                dbname = "DORDARIA2C" + CSelected;
                dbIndex = CSelected.ToString();
            }
            else
            {
                //CREATE DATABASE      
                ArrayList arrList = new ArrayList();
                long tempCompanyID = 0;
                try
                {
                    // A false return and an exception from CreateDatabase give the same message
                    // and stop before any restore.
                    if (!objAdministration.CreateDatabase(DBLocation, "", out newDbName, out dbIndex))
                    {
                        this.ErrMsg = "Failed to create database";
                        return;
                    }
                }
                catch
                {
                    this.ErrMsg = "Failed to create database";
                    return;
                }

                try
                {
                    // CreateCompany reads this list by position, so the order and count of
                    // entries, marked by the index comments, must stay as they are. The new GUID,
                    // the signed-in user and the final 1 mark the company as imported from a
                    // backup.
                    arrList.Add(0);//...0
                    arrList.Add(this.nfilename);//...1
                    arrList.Add(this.nfilename);//...2 display name
                    arrList.Add(0);//Customer Type empty 
                    arrList.Add(0);//VatRegsitered no ...4
                    arrList.Add(newDbName);//..5
                    arrList.Add(dbIndex);//....6
                    arrList.Add(SessionManager.GetModuleXML());//...7
                    arrList.Add(DateTime.Now.ToString("dd/MMM/yyyy"));//...8
                    arrList.Add(DateTime.Now.Month);//vat start month..9
                    arrList.Add(DateTime.Now.Month);//office start month...10
                    arrList.Add(1);//fiscal year //...11
                    arrList.Add(SchemaVersion);//...12
                    arrList.Add("");//Database Download Path...13
                    arrList.Add(string.Empty);//Address 1 ...14
                    arrList.Add(string.Empty);//Address 2..15
                    arrList.Add(string.Empty);//Address 3....16
                    arrList.Add(string.Empty);//City----17
                    arrList.Add(string.Empty);//Zip......18
                    arrList.Add("");//Vat Reg No.......19
                    arrList.Add("");//Income Reg No.....20
                    arrList.Add(1);//IsDuplicate......21
                    arrList.Add(1);//IsDecimal......22
                    arrList.Add(0);//IsAutoMail............23
                    arrList.Add(0);//AutoMail Interval...............24
                    arrList.Add(Guid.NewGuid().ToString());//GUID.........25
                    arrList.Add(oParent.UserName);//ClintUserName......26
                    arrList.Add(oParent.UserID);//CLintID...........27
                    arrList.Add(1);// IsImportedFromBackup.............28

                    objAdministration.CreateCompany(arrList, out tempCompanyID);

                    dbname = newDbName;

                }
                catch (Exception ex)
                {
                    this.ErrMsg = "Failed to creating the Company :\n\n" + ex.Message;
                    return;
                }
            }
            // WITH REPLACE overwrites the target database. Single quotes in the path are doubled
            // so they stay inside the SQL literal, and ".Bak" is appended. For example, Loc C:\Bk
            // and Acme.zip give FROM DISK = 'C:\Bk\Acme.Bak'.
            string Qry = "Restore DATABASE " + dbname + " FROM DISK = '" + BakFilePath.Replace("'", "''") + ".Bak' WITH REPLACE";

            try
            {
                long numberRec;
                // Open connections to the target database are closed first, since SQL Server
                // cannot restore over a database that other sessions are using.
                objAdministration.KillConnections(dbname, Environment.MachineName, 0, out numberRec);
                string error = "";
                int result = objAdministration.ExecuteScript(Qry, 0, ref error);
                // The restore counts as failed only when error text came back and the result is 0.
                if (!string.IsNullOrEmpty(error) && result == 0)
                {
                    this.ErrMsg = error;
                    return;
                }
                
                // The batch sets the registry company's VersionNo to the highest VersionNo in the
                // restored database's ADM_Versions when that table is found; otherwise it uses
                // SchemaVersion.
                Qry = "declare @Verion nvarchar(50) set @Verion='" + SchemaVersion + "'";
                Qry += " if exists(select name from sys.tables where name='ADM_Versions') ";
                Qry += "  set @Verion=(select top 1 VersionNo from [DORDARIA2C" + dbIndex +"].[dbo].ADM_Versions order by VersionNo desc)";
                Qry += "        update [DORDARIA2C].[dbo].ADM_Company set VersionNo=@Verion where DBIndex=" + dbIndex;
                //-----------Below part for Insert missing user and usercompanymap
                Qry += " 	declare @i int,@cnt int,@UserID bigint,@CompID bigint";
                // @tab collects restored users whose user names are missing from the registry. Its
                // identity id runs 1 to n, so the loop below can fetch them one at a time.
                Qry += " 	Declare @tab table(id int identity(1,1),USerID bigint)";
                Qry += " 	insert into @tab";
                Qry += " 	select UserID FROM [DORDARIA2C" + dbIndex + "].[dbo].[ADM_Users]";
                Qry += " 	where UserName not in (select UserName from [DORDARIA2C].[dbo].ADM_Users)";
                Qry += " 	select @CompID=CompanyID from [DORDARIA2C].dbo.ADM_Company";
                Qry += " 	where DBIndex=" + dbIndex;
                // Registry users whose names already appear in the restored company, and who are not
                // yet mapped to it, are mapped to it. User 1 and the signed-in user are left out.
                Qry += "  insert into [DORDARIA2C].dbo.ADM_UserCompanyMap(UserID,CompanyID,IsDefault,GUID,CreatedBy,CreatedDate) ";
                Qry += "  select 	UserID ,@CompID,0,NEWID(),'admin',CONVERT(FLOAT,GETDATE()) from [DORDARIA2C].dbo.ADM_Users";
                Qry += "	where UserName in (select UserName from [DORDARIA2C" + dbIndex + "].[dbo].ADM_Users) ";
                Qry += "	and UserID not in (1," + oParent.UserID + ")";
                Qry += "	and UserID not in (select UserID from [DORDARIA2C].dbo.ADM_UserCompanyMap where CompanyID=@CompID)";
                // Each queued user is copied into the registry with IsUserdefined 1 and a new
                // CompanyGUID, and @@identity gives the new UserID to map to the company. For
                // example, if the restored database has alice and bob and the registry has only
                // alice, then @cnt is 1 and only bob is copied and mapped.
                Qry += " 	select @cnt=COUNT(id) from @tab";
                Qry += " 	set @i=0";
                Qry += " 	while(@i<@cnt)";
                Qry += " 	begin ";
                Qry += " 		set @i=@i+1 ";
                Qry += " 		insert into [DORDARIA2C].[dbo].ADM_Users(UserName,Password,StatusID,DefaultLanguage,FirstName,MiddleName,LastName,Address1,Address2,Address3";
                Qry += " ,City,State,Zip,Country,Phone1,Phone2,Fax,Email1,Email2,Website,GUID,Description,CreatedBy,CreatedDate,ModifiedBy,ModifiedDate";
                Qry += " ,Email1Password,Email2Password,DefaultScreenXML,IsPassEncr";
                Qry += " ,IsUserdefined,CompanyGUID)";
                Qry += " 		SELECT UserName,Password,StatusID,DefaultLanguage,FirstName,MiddleName,LastName,Address1,Address2,Address3";
                Qry += " ,City,State,Zip,Country,Phone1,Phone2,Fax,Email1,Email2,Website,GUID,Description,CreatedBy,CreatedDate,ModifiedBy,ModifiedDate";
                Qry += " ,Email1Password,Email2Password,DefaultScreenXML,IsPassEncr";
                Qry += " ,1,newid()";
                Qry += " 		FROM [DORDARIA2C" + dbIndex + "].[dbo].[ADM_Users]";
                Qry += " 		 where UserID=(select USerID from @tab where id=@i) ";
                Qry += " 		set @UserID=@@identity ";
                Qry += " 		if not exists (select usercompanymapid from [DORDARIA2C].dbo.adm_usercompanymap where userid=@UserID and companyid=@CompID) ";
                Qry += " 		insert into [DORDARIA2C].dbo.ADM_UserCompanyMap(UserID,CompanyID,IsDefault,GUID,CreatedBy,CreatedDate) ";
                Qry += " 		values(@UserID,@CompID,0,NEWID(),'admin',CONVERT(FLOAT,GETDATE())) ";
                Qry += " 	end ";
          


                // The sync batch runs with the company's DBIndex as its second argument, unlike
                // the restore, which passes 0.
                result = objAdministration.ExecuteScript(Qry, Convert.ToInt32(dbIndex));

                // Only a .Bak extracted from a zip is deleted after the restore. A .bak chosen
                // directly is left in the folder.
                if (ext.ToLower() == "zip")
                {
                    //// Delete the .bak file which is created from .zip file
                    FileInfo bfi = new FileInfo(BakFilePath + @".Bak");
                    bfi.Delete();
                }
            }
            catch (Exception ex)
            {
                this.ErrMsg = ex.Message;
                return;
            }

        }
        
        #region Decrypt

        /// <summary>
        /// Enables the new-company name box only while the checkbox is ticked. The constructor also
        /// calls this with null arguments.
        /// </summary>
        private void IsNewCompany_Checked(object sender, RoutedEventArgs e)
        {
            this.NewFileName.IsEnabled = this.IsNewCompany.IsChecked.Value;
        }

        /// <summary>
        /// Enables the passcode box only while the decrypt checkbox is ticked. The constructor also
        /// calls this with null arguments.
        /// </summary>
        private void IsDecrypt_Checked(object sender, RoutedEventArgs e)
        {
            this.PassCode.IsEnabled = this.IsDecrypt.IsChecked.Value;
        }
        #endregion

        #endregion
        #endregion
    }
}
