/*
 * Runs an administration window over a central database (index 0) and a set of per-company
 * databases, each reached by its DBIndex. BindData runs on load and again after status changes,
 * deletes and script reloads; it copies the company tables into grid tables with an added Select
 * column and fills every company combo from CompanyListdt sorted by Name. Bulk actions walk the
 * Select flags of a grid's DataView and call one DBHandler method per ticked company, then compare
 * the number selected with the number that succeeded to pick the message. Long jobs (version
 * upgrade, company delete, column alterations, offline conversion) run on BackgroundWorker threads
 * and report back through shared fields, Dispatcher.Invoke or the bound OfflineMessage property.
 * Add-on modules, patches, SQL Server Agent jobs and stored-procedure encryption are applied with
 * scripts that are either read from folders beside the executable or built inline.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using DORDARIA.COMMON;
using DORDARIA.DBHandler;
using System.Configuration;
using System.Data;
using System.ComponentModel;
using System.Text;
using System.Xml;
using System.Diagnostics;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using System.Security.Cryptography;
using System.Threading;
using System.Text.RegularExpressions;

namespace DORDARIA.DB
{
    /// <summary>
    /// Interaction logic for AdminOptions.xaml
    /// </summary>
    public partial class AdminOptions : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The two tab helpers are created before DataContext is set to this window, so XAML
        /// bindings that reach CopySettingsObject, LicenseTabObject and OfflineMessage find live
        /// objects the first time they are evaluated.
        /// </summary>
        public AdminOptions()
        {
            InitializeComponent();
            CopySettingsObject = new CopySettings();
            LicenseTabObject = new LicenseTab();
            this.DataContext = this;
        }
        /// <summary>
        /// These plain auto-properties raise no change notification, so replacing either object
        /// after load would leave existing bindings on the old instance; BindData therefore clears
        /// and refills their item lists in place.
        /// </summary>
        public CopySettings CopySettingsObject { get; set; }
        public LicenseTab LicenseTabObject { get; set; }

        /// <summary>
        /// Company table handed in by the caller before the window is shown. BindData overwrites it
        /// with whatever table it receives, its DefaultView sort sets the combo order, and the
        /// upgrade worker filters it on NumVersionNo.
        /// </summary>
        public DataTable CompanyListdt;
        /// <summary>
        /// Passed as a positional parameter to most DBHandler calls in this window, and handed on
        /// to the VAT and GST admin windows.
        /// </summary>
        public string UserName;
        /// <summary>
        /// Sent with each version upgrade and handed on to the VAT and GST windows.
        /// </summary>
        public int UserID;

        /// <summary>
        /// Copy of the company-licence checkbox, taken on the UI thread in btnUpdateVersion_Click
        /// because the upgrade worker cannot read the control.
        /// </summary>
        private bool IsCompanyModLic = false;
        /// <summary>
        /// Last view taken from the reindex grid. Delete_Click stores it here so that
        /// DeleteCompany, running on the worker thread, can walk the rows without touching the
        /// control.
        /// </summary>
        private DataView dv = null;
        /// <summary>
        /// Set by Delete_Click. backgroundWorker1_DoWork deletes only while it is true, and the
        /// completion handler uses it to choose the delete messages.
        /// </summary>
        private bool isDelete = false;
        /// <summary>
        /// Set by CheckBox_Checked just before it ticks Selectall, so the Selectall handler, which
        /// fires synchronously, does not re-tick every row; that handler then resets the flag.
        /// </summary>
        private bool isselectedall = false;
        /// <summary>
        /// Set by CheckBox_Unchecked before it unticks Selectall, so the Selectall handler leaves
        /// the other rows ticked instead of clearing them all.
        /// </summary>
        private bool isunselected = false;
        /// <summary>
        /// Same suppression flags as the two above, for the reindex grid and its SelectReindexall
        /// box.
        /// </summary>
        private bool isReindexselectall = false;
        private bool isReindexunselectall = false; 

        /// <summary>
        /// A new worker is made for every delete run, and the handlers are attached to that new
        /// instance each time.
        /// </summary>
        private BackgroundWorker backgroundWorker1;
        /// <summary>
        /// Cnt counts the companies a delete run attempted and Ext those whose delete reported
        /// affected rows. Both are reset in Delete_Click and compared in the completion handler, so
        /// 3 and 3 means full success.
        /// </summary>
        int Cnt = 0;
        int Ext = 0;

        /// <summary>
        /// CompanyListdt must be assigned before the window loads, since BindData reads its columns
        /// straight away.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Logger.DebugLog("DB AdminOptions", "Load", "Entering");
            // The Yes/No buttons for the script refresh stay hidden until btnRefresh_Click asks
            // for confirmation.
            MessageButtons.Visibility = Visibility.Collapsed;
            txtUpgradeServerPath.Text = ConfigurationManager.AppSettings["ClientKITPath"];
            BindData(CompanyListdt);
            this.txtPatchVersionNo.Text = SessionManager.VersionNo;
            Logger.DebugLog("DB AdminOptions", "Load", "Exiting");

            // The upgrade worker's handlers are wired here, once per load rather than per click,
            // so each upgrade run reuses the same worker.
            workerdbUpgrade.DoWork += workerdbUpgrade_DoWork;
            workerdbUpgrade.RunWorkerCompleted += workerdbUpgrade_RunWorkerCompleted;
        }

        /// <summary>
        /// Builds two grid tables, one copied from dt and one fetched from the central database,
        /// each with an extra boolean Select column, then refills every company combo and the job
        /// day and time pickers. It clears the combo item collections first, so it can be called
        /// again after any change to the company list without duplicating entries.
        /// </summary>
        public void BindData(DataTable dt)
        {
            Logger.DebugLog("DB AdminOptions", "BindData", "Entering");
            CompanyListdt = dt;
            // Columns are added by name only, so every copied column is a string column and values
            // are converted to text as the rows are filled.
            DataTable dtBindings = new DataTable();
            int cnt;
            for (cnt = 0; cnt < dt.Columns.Count; cnt++)
            { dtBindings.Columns.Add(dt.Columns[cnt].ColumnName); }
            if (dt != null)
            {
                // Select is added after the copied columns, so in the copy loop index cnt maps to
                // the same column in dt and Select sits at index dt.Columns.Count.
                dtBindings.Columns.Add("Select", System.Type.GetType("System.Boolean"));
                foreach (DataRow dr in dt.Rows)
                {
                    DataRow row;
                    row = dtBindings.NewRow();
                    // Every rebuilt row starts unticked, so calling BindData again drops any
                    // selection the user had made.
                    row["Select"] = false;
                    for (cnt = 0; cnt < dt.Columns.Count; cnt++)
                    {
                        row[cnt] = dr[cnt];
                    }
                    dtBindings.Rows.Add(row);
                }
                // The grid edits only this copy; ticking boxes and adding the EXEC column during
                // an upgrade never change CompanyListdt.
                CompanyList.ItemsSource = dtBindings.AsDataView();
            }

            // GetCompanyList takes the user name and the flag 1 positionally and runs against
            // database index 0. Its first table feeds the grid used by the reindex, status, delete
            // and language actions.
            ArrayList alParams = new ArrayList();
            alParams.Add(UserName);
            alParams.Add(1);
            long rowsAffected;
            DBHandler.DBHandler dbh = new DBHandler.DBHandler();
            DataSet dsResult = dbh.GetCompanyList(0, alParams, out rowsAffected);
            // A null result leaves the reindex grid on its previous source.
            if (dsResult != null)
            {
                DataTable dtReindexCompanyList = new DataTable();
                for (int i = 0; i < dsResult.Tables[0].Columns.Count; i++)
                    dtReindexCompanyList.Columns.Add(dsResult.Tables[0].Columns[i].ColumnName);
                dtReindexCompanyList.Columns.Add("Select", System.Type.GetType("System.Boolean"));
                foreach (DataRow dr in dsResult.Tables[0].Rows)
                {
                    DataRow row1 = dtReindexCompanyList.NewRow();
                    row1["Select"] = false;
                    for (int i = 0; i < dsResult.Tables[0].Columns.Count; i++)
                    {
                        row1[i] = dr[i];
                    }
                    dtReindexCompanyList.Rows.Add(row1);
                }
                ReindexCompanyList.ItemsSource = dtReindexCompanyList.AsDataView();
            }
            // One list instance is shared by the offline, enhancement and add-on combos, so all
            // three show the same companies in the same Name order.
            List<ComboBoxItems> list = new List<ComboBoxItems>();

            List<ComboBoxItems> lstencBoxItems = new List<ComboBoxItems>();
            List<ComboBoxItems> lstencBoxItems2 = new List<ComboBoxItems>();

            // "ALL" (-1) lets password encryption run over every company, and "DORDARIA2C" (0) is
            // the central database; the maintenance combo instead starts with an empty entry so a
            // company must be chosen.
            lstencBoxItems.Add(new ComboBoxItems("ALL", "-1"));
            lstencBoxItems.Add(new ComboBoxItems("DORDARIA2C", "0"));

            lstencBoxItems2.Add(new ComboBoxItems("", ""));

            // Items are cleared first because BindData runs several times per window. The license
            // list then gets the central entry, value 0, ahead of the companies.
            LicenseTabObject.CompanyList.Items.Clear();
            CopySettingsObject.FromDataBase.Items.Clear();
            CopySettingsObject.ToDataBase.Items.Clear();
            LicenseTabObject.CompanyList.Items.Add(new ComboBoxItems("DORDARIA2C", "0"));

            // Sorting the default view orders every combo by Name, while the upgrade grid above
            // was filled from dt.Rows and keeps the table's own row order.
            CompanyListdt.DefaultView.Sort = "Name";
            foreach (DataRowView dr in CompanyListdt.DefaultView)
            {
                // Each combo entry pairs the company name as text with its DBIndex as value; later
                // handlers convert that value to int to pick the database.
                lstencBoxItems.Add(new ComboBoxItems(dr["Name"].ToString(), dr["DBIndex"].ToString()));
                lstencBoxItems2.Add(new ComboBoxItems(dr["Name"].ToString(), dr["DBIndex"].ToString()));
                LicenseTabObject.CompanyList.Items.Add(new ComboBoxItems(dr["Name"].ToString(), dr["DBIndex"].ToString()));
                list.Add(new ComboBoxItems(dr["Name"].ToString(), dr["DBIndex"].ToString()));
                CopySettingsObject.FromDataBase.Items.Add(new ComboBoxItems(dr["Name"].ToString(), dr["DBIndex"].ToString()));
                CopySettingsObject.ToDataBase.Items.Add(new ComboBoxItems(dr["Name"].ToString(), dr["DBIndex"].ToString()));
            }

            // The encryption combo defaults to its first entry, ALL, with value -1.
            cmbEncryptCompany.ItemsSource = lstencBoxItems;
            if (lstencBoxItems.Count > 0)
            {
                cmbEncryptCompany.SelectedValue = lstencBoxItems[0].Value;
            }

            // The offline combo defaults to the first company, while cmbEnha starts empty, so
            // Doc_Click asks for a choice.
            cmbOfflineCompany.ItemsSource = list;
            cmbEnha.ItemsSource = list;

            if (list.Count > 0)
            {
                cmbOfflineCompany.SelectedValue = list[0].Value;
            }

            // Selects the central entry, value 0, in the license company list.
            LicenseTabObject.CompanyList.SelectedValue = "0";
            cmbCompanyAddOn.ItemsSource = list;

            // The maintenance combo starts on its empty entry, which every job button rejects
            // until a real company is picked.
            cmbDBMainCompany.ItemsSource = lstencBoxItems2;
            if (lstencBoxItems2.Count > 0)
            {
                cmbDBMainCompany.SelectedValue = lstencBoxItems2[0].Value;
            }

            // Each weekday item has the same text and value. The job scripts turn that name into
            // SQL Server Agent's weekday bit: Sunday 1, Monday 2, and so on up to Saturday 64.
            cmbDBMainDay.Items.Clear();
            cmbDBMainDay.Items.Add(new ComboBoxItems("Sunday", "Sunday"));
            cmbDBMainDay.Items.Add(new ComboBoxItems("Monday", "Monday"));
            cmbDBMainDay.Items.Add(new ComboBoxItems("Tuesday", "Tuesday"));
            cmbDBMainDay.Items.Add(new ComboBoxItems("Wednesday", "Wednesday"));
            cmbDBMainDay.Items.Add(new ComboBoxItems("Thursday", "Thursday"));
            cmbDBMainDay.Items.Add(new ComboBoxItems("Friday", "Friday"));
            cmbDBMainDay.Items.Add(new ComboBoxItems("Saturday", "Saturday"));
            cmbDBMainDay.SelectedIndex = 0;

            // Only the hours and minutes of this value are used later, formatted as HHmm, so the
            // default 04:00 becomes 0400 and then the start time 040000 in the rebuild job.
            this.dtpDBMainTime.Value = new DateTime(DateTime.Now.Date.Year, DateTime.Now.Date.Month, DateTime.Now.Date.Day, 4, 00, 0);

            cmbDBMainDayStat.Items.Clear();
            cmbDBMainDayStat.Items.Add(new ComboBoxItems("Sunday", "Sunday"));
            cmbDBMainDayStat.Items.Add(new ComboBoxItems("Monday", "Monday"));
            cmbDBMainDayStat.Items.Add(new ComboBoxItems("Tuesday", "Tuesday"));
            cmbDBMainDayStat.Items.Add(new ComboBoxItems("Wednesday", "Wednesday"));
            cmbDBMainDayStat.Items.Add(new ComboBoxItems("Thursday", "Thursday"));
            cmbDBMainDayStat.Items.Add(new ComboBoxItems("Friday", "Friday"));
            cmbDBMainDayStat.Items.Add(new ComboBoxItems("Saturday", "Saturday"));
            cmbDBMainDayStat.SelectedIndex = 0;

            // The statistics job defaults to 06:00, which is sent as start time 060000.
            this.dtpDBMainTimeStat.Value = new DateTime(DateTime.Now.Date.Year, DateTime.Now.Date.Month, DateTime.Now.Date.Day, 6, 00, 0);

            // A feature row is hidden unless its licence key exists and its value reads TRUE in
            // any letter case; a missing key or any other text, such as 1, hides it. The Vendor
            // Portal row has no such check here.
            if (!SessionManager.LicenseSettings.ContainsKey("EFeature1") || SessionManager.LicenseSettings["EFeature1"].ToString().ToUpper() != "TRUE")
            {
                lblFMVersionLbl.Visibility = Visibility.Collapsed;
                lblFMVersion.Visibility = Visibility.Collapsed;
                btnFMUpdate.Visibility = Visibility.Collapsed;
            }

            if (!SessionManager.LicenseSettings.ContainsKey("EFeature2") || SessionManager.LicenseSettings["EFeature2"].ToString().ToUpper() != "TRUE")
            {
                lblMRP2VersionLbl.Visibility = Visibility.Collapsed;
                lblMRP2Version.Visibility = Visibility.Collapsed;
                btnMrp2Update.Visibility = Visibility.Collapsed;
            }

            if (!SessionManager.LicenseSettings.ContainsKey("EFeature3") || SessionManager.LicenseSettings["EFeature3"].ToString().ToUpper() != "TRUE")
            {
                lblBiddingVersionLbl.Visibility = Visibility.Collapsed;
                lblBiddingVersion.Visibility = Visibility.Collapsed;
                btnBiddingUpdate.Visibility = Visibility.Collapsed;
            }
            if (!SessionManager.LicenseSettings.ContainsKey("EFeature4") || SessionManager.LicenseSettings["EFeature4"].ToString().ToUpper() != "TRUE")
            {
                lblResourcePlanningVersionLbl.Visibility = Visibility.Collapsed;
                lblResourcePlanningVersion.Visibility = Visibility.Collapsed;
                btnResourcePlanningUpdate.Visibility = Visibility.Collapsed;
            }
            Logger.DebugLog("DB AdminOptions", "BindData", "Exiting");
        }

        /// <summary>
        /// Empties the central ADM_Scripts table and reloads it from every AppData version folder,
        /// since InsertScripts(0) accepts any folder whose dot-less number is above zero.
        /// </summary>
        private void TempRefreshScripts()
        {
            Logger.DebugLog("DB AdminOptions", "TempRefreshScripts", "Entering");
            DBHandler.DBHandler dbh = new DBHandler.DBHandler();
            string Status;
            dbh.ExecuteScript(0, "truncate table ADM_Scripts", out Status);
            InsertScripts(0);
            Logger.DebugLog("DB AdminOptions", "TempRefreshScripts", "Exiting");
        }

        /// <summary>
        /// Written by the upgrade worker and shown by its completion handler, which runs on the UI
        /// thread.
        /// </summary>
        string dbUpgradeMessage = string.Empty;
        /// <summary>
        /// Created with the window; its DoWork and completion handlers are attached in
        /// Window_Loaded.
        /// </summary>
        BackgroundWorker workerdbUpgrade = new BackgroundWorker();
        string errMsg = string.Empty;

        /// <summary>
        /// Starts a version upgrade on workerdbUpgrade for every ticked company in the upgrade
        /// grid, and disables the whole window until the completion handler re-enables it.
        /// </summary>
        private void btnUpdateVersion_Click(object sender, RoutedEventArgs e)
        {
            Logger.DebugLog("DB AdminOptions", "Update Version", "Entering");
            lblMessage.Text = string.Empty;
            MessageButtons.Visibility = Visibility.Collapsed;

            // An empty grid returns before the window is disabled, so nothing needs undoing.
            if (CompanyList.Items.Count == 0) return;

            dbUpgradeMessage = string.Empty;
            this.IsEnabled = false;
            dbUpgradeProgresslabel.Content = "Updating Database. Please Wait...";
            dbUpgradeProgress.Visibility = Visibility.Visible;

            DataView dv = CompanyList.ItemsSource as DataView;
            if (dv != null)
            {
                // EXEC is added once to the grid's own table. The worker sets it true for each
                // upgraded company, and the completion handler removes those rows.
                if (!dv.Table.Columns.Contains("EXEC"))
                    dv.Table.Columns.Add("EXEC", typeof(bool));
                // IsBusy keeps a second click from starting the running worker again, which would
                // throw.
                if (!workerdbUpgrade.IsBusy)
                {
                    // The checkbox and the grid's view are read here on the UI thread, and the
                    // worker reads only the copied field and its argument.
                    IsCompanyModLic = chkBasedOnCompLIC.IsChecked.Value;
                    workerdbUpgrade.RunWorkerAsync(CompanyList.ItemsSource);
                }
            }

            Logger.DebugLog("DB AdminOptions", "Update Version", "Exiting");
        }

        /// <summary>
        /// Runs on the UI thread after the worker ends: it restores the window, shows the summary
        /// message and drops the upgraded rows from the grid.
        /// </summary>
        private void workerdbUpgrade_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.IsEnabled = true;
            dbUpgradeProgress.Visibility = Visibility.Collapsed;
            lblMessage.Text = dbUpgradeMessage;

            DataTable dt = (CompanyList.ItemsSource as DataView).Table;
            // Walks backwards so that RemoveAt does not shift rows not yet visited. With rows 0 to
            // 3 and EXEC set on 1 and 2, row 3 stays, rows 2 and 1 go, and row 0 stays.
            for (int i = dt.Rows.Count - 1; i >= 0; i--)
            {
                // Rows the worker never marked hold DBNull in the added column, which
                // Convert.ToBoolean cannot read, so that case is tested first.
                if (dt.Rows[i]["EXEC"] != DBNull.Value && Convert.ToBoolean(dt.Rows[i]["EXEC"]))
                {
                    dt.Rows.RemoveAt(i);
                }
            }

        }

        /// <summary>
        /// Runs on the worker thread. It makes sure the central script table is filled, then calls
        /// ExecuteVersionScripts once per ticked company and sums the results into
        /// dbUpgradeMessage.
        /// </summary>
        private void workerdbUpgrade_DoWork(object sender, DoWorkEventArgs e)
        {
            // The filter compares NumVersionNo with the app version stripped of dots, so version
            // 5.3.1 gives NumVersionNo>=531. When no company has reached it, the script table is
            // rebuilt from AppData before any upgrade.
            DataRow[] dr = CompanyListdt.Select("NumVersionNo>="+SessionManager.VersionNo.Replace(".", ""));
            if (dr == null || dr.Length == 0)
                TempRefreshScripts();
            // When the event comes from the worker, sender is set, so the worker thread's culture
            // becomes en-US and conversions on this thread ignore the machine's regional settings.
            if (sender != null)
            {
                string Culture = "en-US";
                System.Globalization.CultureInfo ci;
                ci = new System.Globalization.CultureInfo(Culture);
                System.Threading.Thread.CurrentThread.CurrentCulture = ci;
            }
            // The argument is the grid's DataView. Its Table is the copy made in BindData, so rows
            // are read in table order regardless of any sort the grid applies.
            if (e.Argument is DataView)
            {
                DBHandler.DBHandler dbh = new DBHandler.DBHandler();
                DataTable dt = (e.Argument as DataView).Table;
                int selected = 0;
                int success = 0;
                string failMsg = "";
                // The session module XML is fetched once and reused for every company that has no
                // module list of its own.
                string modules = SessionManager.GetModuleXML();
                for (int index = 0; index < dt.Rows.Count; index++)
                {                   
                    // Select holds a boolean, so ToString gives True or False, which
                    // Convert.ToBoolean reads back.
                    if (Convert.ToBoolean(dt.Rows[index]["Select"].ToString()) == true)
                    {
                        ArrayList alParams;
                        alParams = new ArrayList();

                        // Parameters are positional: company ID, module XML, user ID and the flag
                        // 1.
                        alParams.Add(dt.Rows[index]["CompanyID"].ToString());
                        // With company-based licensing, the module list comes from that company's
                        // own adm_versions rows at its highest version, where the SQL compares
                        // versions as integers with the dots removed.
                        if (IsCompanyModLic)
                        {
                            ArrayList alParams1;
                            alParams1 = new ArrayList();
                            alParams1.Add(@"select Module from adm_versions with(nolock)
where convert(int,replace(VersionNo,'.',''))=(select max(convert(int,replace(VersionNo,'.',''))) from adm_versions with(nolock))
Group BY Module having Module is not null");
                            alParams1.Add(1);

                            string LicxmlMod = "";
                            DBHandler.DBHandler dbh2 = new DBHandler.DBHandler();
                            // The query runs against the company's own database, chosen by its
                            // DBIndex, not against the central one.
                            DataSet ds = dbh2.ExecuteQuery(alParams1, Convert.ToInt32(dt.Rows[index]["DBIndex"]));
                            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Columns.Contains("Module"))
                            {
                                foreach (DataRow drow in ds.Tables[0].Rows)
                                {
                                    // Builds one Row element per module, so modules A and B give
                                    // <XML><Row Mod="A"/><Row Mod="B"/></XML> once wrapped.
                                    LicxmlMod += "<Row Mod=\"" + drow["Module"].ToString() + "\"/>";
                                }
                            }
                            // A company with no module rows falls back to the session module XML.
                            if (LicxmlMod.Length > 0)
                                alParams.Add("<XML>" + LicxmlMod + "</XML>");
                            else
                                alParams.Add(modules);
                        }
                        else
                            alParams.Add(modules);
                        alParams.Add(UserID);
                        alParams.Add(1);

                        selected++;
                        Logger.DebugLog("DB AdminOptions", "Update Version", "Company ID" + dt.Rows[index]["CompanyID"].ToString());

                        string Message;
                        long rowsAffected;
                        // ExecuteVersionScripts runs on the central database with the company ID.
                        // A rowsAffected above zero is the only test of success, and the returned
                        // message is only logged.
                        Message = dbh.ExecuteVersionScripts(0, alParams, out rowsAffected);

                        if (rowsAffected > 0)
                        {
                            // Stored procedures in the upgraded company database are encrypted
                            // before the company is counted as a success.
                            EncryptSP(dt.Rows[index]["DBIndex"].ToString());
                            success++;
                            // The row belongs to a grid-bound table, so the EXEC mark is written
                            // on the UI thread. Invoke waits for the write to finish, so index
                            // still names this row when the lambda runs.
                            Dispatcher.Invoke(new Action(() => dt.Rows[index]["EXEC"] = true));
                            Logger.DebugLog("DB AdminOptions", "Update Version", "Company ID" + dt.Rows[index]["CompanyID"].ToString() + " Message" + Message);


                        }
                        else
                        {
                            // Failed names collect with a trailing comma, which the summary strips
                            // with Remove: "Alpha,Beta," becomes "Alpha,Beta".
                            failMsg += dt.Rows[index]["Name"].ToString() + ",";
                            Logger.ErrorLog("DB AdminOptions", "Update Version", "Company ID" + dt.Rows[index]["CompanyID"].ToString() + " Message" + Message);

                        }
                    }
                }
                // For example, if three companies are ticked and Beta fails, the message is Failed
                // to Update in Beta; if nothing is ticked, it is Select company.
                if (selected > 0)
                {
                    if (selected == success)
                    {
                        dbUpgradeMessage = "Version Updated Successfully";
                    }
                    else
                    {
                        dbUpgradeMessage = "Failed to Update in " + failMsg.Remove(failMsg.Length - 1);
                    }
                }
                else
                {
                    dbUpgradeMessage = "Select company";
                }
            }
        }

        /// <summary>
        /// Closing this window ends the application through Application.Current.Shutdown, so any
        /// other open window closes with it.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Only asks for confirmation; the work happens in Ok_Click when the Ok button of
        /// MessageButtons is pressed.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            lblMessage.Text = "Are you sure you want to refresh the scripts";
            MessageButtons.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// This window is hidden while the modal Backup dialog is open and shown again once it
        /// closes. An exception is shown in lblMessage and logged.
        /// </summary>
        private void btnBackup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MessageButtons.Visibility = Visibility.Collapsed;
                this.Hide();

                Backup backup = new Backup(this);
                backup.ShowDialog();
                this.Show();
            }
            catch (Exception exp)
            {
                lblMessage.Text = exp.Message;
                Logger.ErrorLog("btnBackup_Click + " + exp.Message);
            }
        }

        /// <summary>
        /// Loads script files into the central ADM_Scripts table. Every AppData subfolder whose
        /// name, with dots removed, parses as a number above VersionNO is read file by file, and
        /// each non-empty script is sent to SetScript with its folder name, text, running number
        /// and type.
        /// </summary>
        private void InsertScripts(double VersionNO)
        {
            Logger.DebugLog("DB Login", "InsertScripts", "Entering InsertScripts");

            DBHandler.DBHandler dbh = new DBHandler.DBHandler();
            // When the app runs from a bin\Debug or bin\Release folder, those parts are cut from
            // the base path so AppData is looked up in the project folder: ...\bin\Debug\ becomes
            // ...\ and then ...\AppData.
            String strphysicalPath = AppDomain.CurrentDomain.BaseDirectory.Replace(@"bin\Debug\", "");
            strphysicalPath = strphysicalPath.Replace(@"bin\Release\", "");
            strphysicalPath += "AppData";
            double VersionNo;
            DirectoryInfo dir = new DirectoryInfo(strphysicalPath);
            double total = 0;
            double iSuccesCounter = 1;
            double iErrCounter = 0;

            // A missing AppData folder yields an empty array, so the counting loop does nothing
            // instead of throwing.
            foreach (var folder in dir.Exists ? dir.GetDirectories() : new DirectoryInfo[0])
            {
                // VersionNO is the threshold parameter and VersionNo is only a TryParse target.
                // Folder 5.3.2 reads as 532 and qualifies for any threshold below that.
                if (double.TryParse(folder.Name.Replace(".", ""), out VersionNo) && Convert.ToDouble(folder.Name.Replace(".", "")) > VersionNO)
                {
                    FileInfo[] entries = folder.GetFiles();
                    // The total counts every file that is not a .DordariaDB file in each folder
                    // that qualifies; it is not used to stop the load.
                    total = total + folder.GetFiles().Length - folder.GetFiles("*.DordariaDB").Length;
                }
            }

            if (dir.Exists)
            {
                // Folders are applied in ascending numeric order of their dot-less names, so 5.2.1
                // (521) runs before 5.3 (53) only if 521 < 53 is false; the order follows the
                // dot-less numbers, not the dotted versions, as the script tables compare them.
                // Folders whose names do not parse are left out.
                var folders = dir.GetDirectories().Where(a => double.TryParse(a.Name.Replace(".", ""), out VersionNo)).OrderBy(a => Convert.ToDouble(a.Name.Replace(".", ""))).ToArray();

                foreach (var folder in folders)
                {
                    // The threshold is tested again because the ordered list still holds folders
                    // at or below VersionNO.
                    if (double.TryParse(folder.Name.Replace(".", ""), out VersionNo) && Convert.ToDouble(folder.Name.Replace(".", "")) > VersionNO)
                    {
                        // Files run in the order GetFiles returns them, and ScriptNo restarts at 1
                        // in each folder; skipped and empty files take no number.
                        FileInfo[] entries = folder.GetFiles();
                        int cntVersion = 0;
                        int ScriptNo = 0;
                        for (cntVersion = 0; cntVersion < entries.Length; cntVersion++)
                        {
                            try
                            {
                                // Files with the .DordariaDB extension are never inserted as
                                // scripts.
                                if (string.Compare(entries[cntVersion].Extension, ".DordariaDB", true) == 0)
                                    continue;

                                string txt = File.ReadAllText(entries[cntVersion].FullName);
                                if (txt.Length > 0)
                                {
                                    // Only GO and go followed by CRLF are removed, so the stored
                                    // script is a single batch. Go, or a GO on the last line with
                                    // no line break, stays in the text.
                                    txt = txt.Replace("GO\r\n", "");
                                    txt = txt.Replace("go\r\n", "");
                                    ArrayList alParams;
                                    alParams = new ArrayList();
                                    // Positional parameters for SetScript: 0, folder name, script
                                    // text, running number, type, then 1 and 1.
                                    alParams.Add(0);
                                    alParams.Add(folder.Name);
                                    alParams.Add(txt);
                                    alParams.Add(++ScriptNo);
                                    // The type is BASE for the main script extension. For any
                                    // other extension, the dot and the last two characters are
                                    // dropped, so .XYDB (five characters) becomes Substring(1, 2),
                                    // which is XY.
                                    alParams.Add(string.Compare(entries[cntVersion].Extension, ".REVENUDB", true) == 0
                                        ? "BASE" : entries[cntVersion].Extension.Substring(1, entries[cntVersion].Extension.Length - 3));
                                    alParams.Add(1);
                                    alParams.Add(1);
                                    Logger.DebugLog("DB Login", "InsertScripts", "Executing" + folder.Name + ":" + entries[cntVersion].Name);
                                    long rowsAffected;
                                    string Message;
                                    Message = dbh.SetScript(0, alParams, out rowsAffected);
                                    Logger.DebugLog("DB Login", "InsertScripts", "Success" + folder.Name + ":" + entries[cntVersion].Name);
                                    iSuccesCounter++;
                                }
                            }
                            catch (Exception exp)
                            {
                                Logger.ErrorLog("DB Login", "InsertScripts", "Failed" + folder.Name + ":" + entries[cntVersion].Name + " Message" + exp.Message);
                                iErrCounter++;
                            }

                        }

                    }
                }
            }
            Logger.DebugLog("DB Login", "InsertScripts", "Exiting InsertScripts");
        }

        /// <summary>
        /// Same hide, show and error pattern as btnBackup_Click, around the modal Restore dialog.
        /// </summary>
        private void btnRestore_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MessageButtons.Visibility = Visibility.Collapsed;
                this.Hide();

                Restore restore = new Restore(this);
                restore.ShowDialog();
                this.Show();
            }
            catch (Exception exp)
            {
                lblMessage.Text = exp.Message;
                Logger.ErrorLog("btnBackup_Click + " + exp.Message);
            }
        }

        /// <summary>
        /// The button's CommandParameter picks the action. Index opens ReindexDialog on the reindex
        /// grid's view, which carries the Select ticks; InActive and Active call StatusUpdate with
        /// false or true.
        /// </summary>
        private void Index_Click(object sender, RoutedEventArgs e)
        {

            if (((Button)sender).CommandParameter.ToString() == "Index")
            {
                dv = ReindexCompanyList.ItemsSource as DataView;
                DisplayMessage.Text = "";
                ReindexDialog ob = new ReindexDialog(dv);
                ob.ShowDialog();
            }
            else if (((Button)sender).CommandParameter.ToString() == "InActive")
            {
                Logger.DebugLog("DB AdminOptions", "In-Active", "Entering");
                StatusUpdate(false);
                Logger.DebugLog("DB AdminOptions", "In-Active", "Entering");
            }
            else if (((Button)sender).CommandParameter.ToString() == "Active")
            {
                Logger.DebugLog("DB AdminOptions", "Active", "Entering");
                StatusUpdate(true);
                Logger.DebugLog("DB AdminOptions", "Active", "Entering");
            }
        }

        /// <summary>
        /// Ticks or unticks every row of the upgrade grid to match Selectall, unless a row handler
        /// set the box itself. Both suppression flags are then cleared, so the next user click acts
        /// normally.
        /// </summary>
        private void Selectall_Checked(object sender, RoutedEventArgs e)
        {
            lblMessage.Text = string.Empty;
            if (CompanyList.Items.Count > 0)
            {
                // Convert.ToBoolean returns false for a null boxed bool?, so an indeterminate
                // Selectall counts as unticked.
                if (Convert.ToBoolean(Selectall.IsChecked) == true)
                {
                    if (isselectedall == false)
                    {
                        foreach (DataRowView dr in CompanyList.Items)
                        {
                            dr["Select"] = true;
                        }
                    }
                }
                else if (Convert.ToBoolean(Selectall.IsChecked) == false)
                {
                    if (isunselected == false)
                    {
                        foreach (DataRowView dr in CompanyList.Items)
                        {
                            dr["Select"] = false;
                        }
                    }
                }
                isselectedall = false;
                isunselected = false;
            }

        }

        /// <summary>
        /// After a row is ticked, counts the ticked rows. When all are ticked, it sets
        /// isselectedall before ticking Selectall, because the Selectall handler runs immediately
        /// inside that assignment.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            lblMessage.Text = string.Empty;
            MessageButtons.Visibility = Visibility.Collapsed;
            int totcount = 0;
            int selectcount = 0;
            totcount = CompanyList.Items.Count;
            foreach (DataRowView dr in CompanyList.Items)
            {
                if (Convert.ToBoolean(dr["Select"]) == true)
                {
                    selectcount++;
                }
            }
            if (selectcount == totcount)
            {
                isselectedall = true;
                Selectall.IsChecked = true;
            }
        }

        /// <summary>
        /// After a row is unticked, counts the unticked rows. If some are still ticked, Selectall
        /// is cleared with isunselected set first, so the other rows keep their ticks. For example,
        /// with three rows ticked and one cleared, the count is 1 of 3 and Selectall is unticked.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            lblMessage.Text = string.Empty;
            MessageButtons.Visibility = Visibility.Collapsed;
            int totcount = 0;
            int selectcount = 0;
            totcount = CompanyList.Items.Count;
            foreach (DataRowView dr in CompanyList.Items)
            {
                if (Convert.ToBoolean(dr["Select"]) == false)
                {
                    selectcount++;
                }
            }
            if (selectcount != totcount)
            {
                isunselected = true;
                Selectall.IsChecked = false;
            }
        }

        /// <summary>
        /// Reindex-grid version of Selectall_Checked, using isReindexselectall and
        /// isReindexunselectall. It has no empty-grid check; an empty grid simply loops zero times.
        /// </summary>
        private void SelectReindexall_Checked(object sender, RoutedEventArgs e)
        {
            DisplayMessage.Text = string.Empty;

            if (Convert.ToBoolean(SelectReindexall.IsChecked) == true)
            {
                if (isReindexselectall == false)
                {
                    foreach (DataRowView dr in ReindexCompanyList.Items)
                    {
                        dr["Select"] = true;
                    }
                }
            }
            else if (Convert.ToBoolean(SelectReindexall.IsChecked) == false)
            {
                if (isReindexunselectall == false)
                {
                    foreach (DataRowView dr in ReindexCompanyList.Items)
                    {
                        dr["Select"] = false;
                    }
                }
            }
            isReindexselectall = false;
            isReindexunselectall = false;

        }

        /// <summary>
        /// Reindex-grid version of CheckBox_Checked, driving SelectReindexall.
        /// </summary>
        private void CheckBox_Checked_1(object sender, RoutedEventArgs e)
        {
            DisplayMessage.Text = string.Empty;

            int totcount = 0;
            int selectcount = 0;
            totcount = ReindexCompanyList.Items.Count;
            foreach (DataRowView dr in ReindexCompanyList.Items)
            {
                if (Convert.ToBoolean(dr["Select"]) == true)
                {
                    selectcount++;
                }
            }
            if (selectcount == totcount)
            {
                isReindexselectall = true;
                SelectReindexall.IsChecked = true;
            }
        }

        /// <summary>
        /// Reindex-grid version of CheckBox_Unchecked, driving SelectReindexall.
        /// </summary>
        private void CheckBox_Unchecked_1(object sender, RoutedEventArgs e)
        {
            DisplayMessage.Text = string.Empty;
            int totcount = 0;
            int selectcount = 0;
            totcount = ReindexCompanyList.Items.Count;
            foreach (DataRowView dr in ReindexCompanyList.Items)
            {
                if (Convert.ToBoolean(dr["Select"]) == false)
                {
                    selectcount++;
                }
            }
            if (selectcount != totcount)
            {
                isReindexunselectall = true;
                SelectReindexall.IsChecked = false;
            }
        }

        /// <summary>
        /// Sets the active flag of every ticked company in the reindex grid through
        /// SetCompanyStatus on the central database, clears the tick of each success, then rebuilds
        /// both grids and all combos with BindData.
        /// </summary>
        private void StatusUpdate(bool Active)
        {
            dv = ReindexCompanyList.ItemsSource as DataView;
            DBHandler.DBHandler dbh = new DBHandler.DBHandler();
            DisplayMessage.Text = "";
            // Rows are read through the view, so they follow the grid's current sort.
            if (ReindexCompanyList.Items.Count > 0 && dv != null)
            {
                int selected = 0;
                int succes = 0;
                string failcompany = "";
                for (int index = 0; index < dv.Count; index++)
                {
                    if (Convert.ToBoolean(dv[index]["Select"].ToString()) == true)
                    {
                        ArrayList alParams;
                        alParams = new ArrayList();
                        // Positional parameters: user name, company ID, the active flag, then 1.
                        alParams.Add(UserName);
                        alParams.Add(dv[index]["CompanyID"].ToString());
                        alParams.Add(Active);
                        alParams.Add(1);
                        selected++;
                        if (Active == true)
                        {
                            Logger.DebugLog("DB AdminOptions", "Status as Active", "Company ID" + dv[index]["CompanyID"].ToString());
                        }
                        else
                        {
                            Logger.DebugLog("DB AdminOptions", "Status as In-Active", "Company ID" + dv[index]["CompanyID"].ToString());
                        }

                        string Message;
                        long rowsAffected;
                        Message = dbh.SetCompanyStatus(0, alParams, out rowsAffected);

                        if (rowsAffected > 0)
                        {
                            succes++;
                            // Clearing the tick matters only until BindData below rebuilds the
                            // grid with every row unticked.
                            dv[index]["Select"] = false;
                            if (Active == true)
                            {
                                Logger.DebugLog("DB AdminOptions", "Status as Active", "Company ID" + dv[index]["CompanyID"].ToString() + " Message" + Message);
                            }
                            else
                            {
                                Logger.DebugLog("DB AdminOptions", "Status as In-Active", "Company ID" + dv[index]["CompanyID"].ToString() + " Message" + Message);
                            }

                        }
                        else
                        {
                            failcompany += dv[index]["Name"].ToString() + ",";
                            if (Active == true)
                            {
                                Logger.DebugLog("DB AdminOptions", "Status as Active", "Company ID" + dv[index]["CompanyID"].ToString() + " Message" + Message);
                            }
                            else
                            {
                                Logger.DebugLog("DB AdminOptions", "Status as In-Active", "Company ID" + dv[index]["CompanyID"].ToString() + " Message" + Message);
                            }

                        }
                    }
                }
                if (selected > 0)
                {
                    if (selected == succes)
                    {
                        if (Active == true)
                        {
                            DisplayMessage.Text = "Active status Updated Successfully";
                        }
                        else
                        {
                            DisplayMessage.Text = "In-Active status Updated Successfully";
                        }
                    }
                    else
                    {
                        if (Active == true)
                        {
                            DisplayMessage.Text = "Failed to update Status as Active in " + failcompany.Remove(failcompany.Length - 1);
                        }
                        else
                        {
                            DisplayMessage.Text = "Failed to update Status as In-Active in " + failcompany.Remove(failcompany.Length - 1);
                        }
                    }
                    // CompanyListdt is passed back in unchanged, so the upgrade grid is rebuilt
                    // from the same table while the reindex grid is fetched again from the
                    // database.
                    BindData(CompanyListdt);
                }
                else
                {
                    DisplayMessage.Text = "Select company from list";
                }
            }
        }

        /// <summary>
        /// Shows an indeterminate progress panel in place of the grid content and runs
        /// DeleteCompany on a fresh worker. The reindex grid's view is stored in dv first, because
        /// the worker thread must not read the control.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (((Button)sender).CommandParameter.ToString() == "Delete")
            {
                dv = null;

                Logger.DebugLog("DB AdminOptions", "Delete", "Entering");
                DisplayMessage.Text = "";
                isDelete = true;
                progresslabel.Content = "Deleting the data, please wait.....";
                gridContent.Visibility = Visibility.Hidden;
                Progress.Visibility = Visibility.Visible;
                testProgress.IsIndeterminate = true;
                testProgress.Maximum = Int16.MaxValue;
                testProgress.Minimum = 0;
                testProgress.Value = 0;
                isDelete = true;
                // The counters restart at zero, so the completion handler compares only this run's
                // attempts and successes.
                Cnt = 0;
                Ext = 0;
                dv = ReindexCompanyList.ItemsSource as DataView;
                backgroundWorker1 = new BackgroundWorker();
                backgroundWorker1.DoWork += backgroundWorker1_DoWork;
                backgroundWorker1.RunWorkerCompleted += backgroundWorker1_RunWorkerCompleted;
                backgroundWorker1.RunWorkerAsync();
            }

        }

        /// <summary>
        /// Runs the language switch for each ticked company in the reindex grid. It works on the UI
        /// thread and against the company's own database, chosen by DBIndex, unlike the status and
        /// delete calls, which go through index 0.
        /// </summary>
        private void Enable_Click(object sender, RoutedEventArgs e)
        {
            if (((Button)sender).CommandParameter.ToString() == "EnableIt")
            {
                Logger.DebugLog("DB AdminOptions", "EnableIt", "Entering");
                DBHandler.DBHandler dbh = new DBHandler.DBHandler();
                dv = null;
                dv = ReindexCompanyList.ItemsSource as DataView;
                if (dv != null)
                {
                    int selected = 0;
                    int succes = 0;
                    // FailedComp is shared with DeleteCompany, so it is emptied before each use.
                    FailedComp = "";
                    for (int index = 0; index < dv.Count; index++)
                    {
                        if (Convert.ToBoolean(dv[index]["Select"].ToString()) == true)
                        {
                            ArrayList alParams;
                            alParams = new ArrayList();
                            // EnableLanguage takes only the user name and the flag 1; the company
                            // is chosen by the database index argument.
                            alParams.Add(UserName);
                            alParams.Add(1);
                            selected++;
                            Logger.DebugLog("DB AdminOptions", "EnableIt", "Company ID" + dv[index]["CompanyID"].ToString());

                            string Message;
                            long rowsAffected;
                            Message = dbh.EnableLanguage(Convert.ToInt32(dv[index]["DBIndex"]), alParams, out rowsAffected);

                            if (rowsAffected > 0)
                            {
                                succes++;
                                dv[index]["Select"] = false;
                                Logger.DebugLog("DB AdminOptions", "EnableIt", "Company ID" + dv[index]["CompanyID"].ToString() + " Message" + Message);

                            }
                            else
                            {
                                FailedComp += dv[index]["Name"].ToString() + ",";
                                Logger.ErrorLog("DB AdminOptions", "EnableIt", "Company ID" + dv[index]["CompanyID"].ToString() + " Message" + Message);

                            }
                        }
                    }
                    if (selected > 0)
                    {
                        if (selected == succes)
                        {
                            DisplayMessage.Text = "Italian Enabled Successfully";
                        }
                        else
                        {
                            DisplayMessage.Text = "Failed to Enable Italian In " + FailedComp.Remove(FailedComp.Length - 1);
                        }
                    }
                    else
                    {
                        DisplayMessage.Text = "Select company from list";
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the delete worker: it sets the en-US culture, then deletes only when
        /// Delete_Click has set isDelete.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            if (sender != null)
            {
                string Culture = "en-US";
                System.Globalization.CultureInfo ci;
                ci = new System.Globalization.CultureInfo(Culture);
                System.Threading.Thread.CurrentThread.CurrentCulture = ci;
            }
            if (isDelete)
                DeleteCompany();
        }

        /// <summary>
        /// Runs on the UI thread. An exception thrown in DoWork arrives in e.Error and its text is
        /// shown; otherwise Cnt and Ext decide between full success, a list of failures, and no
        /// selection.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                if (Cnt > 0 && isDelete)
                {
                    // On full success, the company list is read again through GetUserDetails and
                    // its second table is rebound, so the deleted companies leave both grids and
                    // every combo.
                    if (Cnt == Ext)
                    {
                        DisplayMessage.Text = "Deleted Successfully";
                        ArrayList alParams;
                        alParams = new ArrayList();
                        alParams.Add(UserName);
                        alParams.Add(1);
                        long rowsAffected;
                        DBHandler.DBHandler dbh = new DBHandler.DBHandler();
                        DataSet ds = dbh.GetUserDetails(0, alParams, out rowsAffected);
                        BindData(ds.Tables[1]);
                        Logger.DebugLog("DB AdminOptions", "Delete", "Entering");
                    }
                    else
                    {
                        // A partial run leaves the grids as they are, so deleted companies still
                        // show until a later rebind.
                        DisplayMessage.Text = "Failed to Delete in " + FailedComp.Remove(FailedComp.Length - 1);
                    }
                }
                else
                {
                    DisplayMessage.Text = "Select company from list";
                }
            }
            else
            {
                DisplayMessage.Text = e.Error.Message;
            }
            // The grid content comes back whatever the outcome, errors included.
            gridContent.Visibility = Visibility.Visible;
            Progress.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Comma-terminated list of failed company names, written by Enable_Click and DeleteCompany
        /// and read by the delete completion handler.
        /// </summary>
        string FailedComp = "";
        string MainPath = string.Empty;

        /// <summary>
        /// Runs on the worker thread over the view stored in dv. It calls DeleteCompany on the
        /// central database for each ticked row and updates the shared Cnt, Ext and FailedComp.
        /// </summary>
        private void DeleteCompany()
        {
            DBHandler.DBHandler dbh = new DBHandler.DBHandler();
            if (dv != null)
            {
                FailedComp = "";
                for (int index = 0; index < dv.Count; index++)
                {
                    if (Convert.ToBoolean(dv[index]["Select"].ToString()) == true)
                    {
                        ArrayList alParams;
                        alParams = new ArrayList();
                        alParams.Add(UserName);
                        // Positional parameters: user name, company ID, then 1.
                        alParams.Add(dv[index]["CompanyID"].ToString());
                        alParams.Add(1);
                        Cnt++;
                        Logger.DebugLog("DB AdminOptions", "Delete", "Company ID" + dv[index]["CompanyID"].ToString());
                        string Message;
                        long rowsAffected;
                        Message = dbh.DeleteCompany(0, alParams, out rowsAffected);

                        if (rowsAffected > 0)
                        {
                            Ext++;
                            // The tick is cleared through the dispatcher because the view is bound
                            // to the grid. Invoke waits for the write to finish, so index still
                            // names this row.
                            Dispatcher.Invoke(new Action(() => dv[index]["Select"] = false));
                            Logger.DebugLog("DB AdminOptions", "Delete", "Company ID" + dv[index]["CompanyID"].ToString() + " Message" + Message);
                        }
                        else
                        {
                            FailedComp += dv[index]["Name"].ToString() + ",";
                            Logger.ErrorLog("DB AdminOptions", "Delete", "Company ID" + dv[index]["CompanyID"].ToString() + " Message" + Message);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Publishes the client kit. It writes a version XML naming the configured version and the
        /// kit archive location, delivers it and the archive to the upgrade path by FTP, HTTP or
        /// file copy, then saves the path back into the app's config file.
        /// </summary>
        private void RemoteKit_Click(object sender, RoutedEventArgs e)
        {
            this.Dp.Text = string.Empty;

            if (string.IsNullOrWhiteSpace(txtUpgradeServerPath.Text))
            {
                Dp.Text = "Please Enter Upgrade Server Path";
                txtUpgradeServerPath.Focus();
                return;
            }

            try
            {
                // The archive is looked up in the current working directory, not beside the
                // executable.
                if (!File.Exists("RevenU.zip"))
                {
                    Dp.Text = "\"RevenU.zip\" File Not Found";
                    return;
                }
                txtUpgradeServerPath.Text = txtUpgradeServerPath.Text.Trim();

                String versionpath, appurlpath;

                // The path is lower-cased and any checkversion.xml in it is removed, so the user
                // may enter either the folder or the full file path; a path ending in
                // CheckVersion.xml becomes its folder.
                string path = txtUpgradeServerPath.Text.ToLower();
                path = path.Replace("checkversion.xml", "");

                if (DordariaFile.IsPathExists(path))
                {
                    versionpath = System.IO.Path.Combine(path, "CheckVersion.xml");
                    appurlpath = System.IO.Path.Combine(path, "Revenu.zip");

                    XmlDocument doc = new XmlDocument();
                    // The XML is built by string concatenation from the configured Version setting
                    // and the archive path combined with the folder.
                    doc.LoadXml("<VersionConfig><AvailableVersion>" + ConfigurationManager.AppSettings["Version"] + "</AvailableVersion>" +
                    @"<ApplicationUrl>" + appurlpath + "</ApplicationUrl></VersionConfig>"
               );
                    // The document is saved to the working directory first, because every delivery
                    // branch below reads that local copy.
                    doc.Save("CheckVersion.xml");

                    // The branch follows the lower-cased prefix. ftp uploads both files; http
                    // posts only the version XML to the path itself; anything else is treated as a
                    // file-system path, and both files are copied there, overwriting older ones.
                    if (path.StartsWith("ftp"))
                    {
                        DordariaFile.ftpUpload(versionpath, "CheckVersion.xml");
                        DordariaFile.ftpUpload(appurlpath, "Revenu.zip");
                    }
                    else if (path.StartsWith("http"))
                    {
                        System.Net.WebClient wclient = new System.Net.WebClient();
                        wclient.UploadFile(path, "POST", "CheckVersion.xml");
                    }
                    else
                    {
                        File.Copy("CheckVersion.xml", versionpath, true);
                        File.Copy("Revenu.zip", appurlpath, true);
                    }
                    // A failure while updating the config file is only logged, so the upload is
                    // still reported as successful.
                    try
                    {
                        System.Xml.XmlDocument expdoc = new System.Xml.XmlDocument();
                        expdoc.Load("DORDARIA.DB.exe.config");
                        XmlNode mynode = expdoc.DocumentElement.SelectSingleNode("appSettings");
                        foreach (XmlNode node in mynode.ChildNodes)
                        {
                            // Only the first appSettings entry keyed ClientKITPath is changed, and
                            // it receives the trimmed text as typed, not the lower-cased path.
                            // Window_Loaded reads this key to prefill the box on a later start.
                            if (node.Attributes != null && node.Attributes["key"] != null && node.Attributes["key"].Value == "ClientKITPath")
                            {
                                node.Attributes["value"].Value = txtUpgradeServerPath.Text;
                                break;
                            }
                        }
                        expdoc.Save("DORDARIA.DB.exe.config");
                        // The same document is also written to TempDBapp.txt in the working
                        // directory.
                        expdoc.Save("TempDBapp.txt");
                    }
                    catch (Exception ex)
                    {
                        Logger.ErrorLog("DB AdminOptions", "RemoteKit->DORDARIA.DB.exe.config", ex.Message);
                    }
                    Dp.Text = "Uploaded Successfully";
                }
                else
                {
                    Dp.Text = "Path Not Found";
                }
            }
            catch (Exception exp)
            {
                Dp.Text = exp.Message;
            }
        }

        /// <summary>
        /// Encrypts the first box with Util.EncryptString, using no per-user passphrase, and shows
        /// the result in the second box.
        /// </summary>
        private void EncryptText_Click(object sender, RoutedEventArgs e)
        {
            txtEncryptMsg.Text = string.Empty;
            txtEncNormalText2.Text = Util.EncryptString(txtEncNormalText1.Text, "");
        }

        /// <summary>
        /// Reverse of EncryptText_Click, using Util.DecryptString with the same passphrase
        /// argument.
        /// </summary>
        private void DecryptText_Click(object sender, RoutedEventArgs e)
        {
            txtEncryptMsg.Text = string.Empty;
            txtEncDecrText2.Text = Util.DecryptString(txtEncDecrText1.Text, "");
        }

        /// <summary>
        /// Starts a column-alteration run for the company chosen in cmbEnha on a new worker. The
        /// button's CommandParameter (INV, Acc or Bill) and the company's DBIndex travel in one
        /// ArrayList argument.
        /// </summary>
        private void Doc_Click(object sender, RoutedEventArgs e)
        {
            if (cmbEnha.SelectedValue == null)
            {
                MessageBox.Show("select Company.");
                return;
            }
            Button btn = sender as Button;
            if (btn != null)
            {
                BackgroundWorker bgw = new BackgroundWorker();
                bgw.DoWork += new DoWorkEventHandler(BGW_DoWork);
                bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BGW_RunWorkerCompleted);
                ArrayList al = new ArrayList();
                al.Add(btn.CommandParameter);
                al.Add(cmbEnha.SelectedValue);
                bgw.RunWorkerAsync(al);
            }
        }

        /// <summary>
        /// Swaps the progress panel back for the buttons; no result is shown.
        /// </summary>
        private void BGW_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            dbEnWP.Visibility = Visibility.Visible;
            dbEnProg.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// These helpers marshal label and progress-bar updates to the UI thread, because the
        /// alteration methods call them from the worker.
        /// </summary>
        private void UpdateUIlabel(string message)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                dbEnlabel.Content = message;
            }));
        }
        private void UpdateUIProglabel(string message)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                dbEnProglabel.Content = message;
            }));
        }
        /// <summary>
        /// Resets the bar to zero at the start of each table.
        /// </summary>
        private void UpdateUIProgbarval()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                dbEnProgBar.Value=0;
            }));
        }
        /// <summary>
        /// Adds 4 per step; AlterACC makes 20 steps and ends at 80, and AlterINV makes 23 and ends
        /// at 92.
        /// </summary>
        private void UpdateProgbar()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                dbEnProgBar.Value+=4;
            }));
        }
        
        /// <summary>
        /// Runs on a worker thread. It sets the culture, swaps panels on the UI thread, then alters
        /// the main table and its history table for INV or Acc; Bill only changes the label.
        /// </summary>
        private void BGW_DoWork(object sender, DoWorkEventArgs e)
        {
            if (sender != null)
            {
                string Culture = "en-US";
                System.Globalization.CultureInfo ci;
                ci = new System.Globalization.CultureInfo(Culture);
                System.Threading.Thread.CurrentThread.CurrentCulture = ci;
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                dbEnWP.Visibility = Visibility.Collapsed;
                dbEnProg.Visibility = Visibility.Visible;
            }));
            // The first item is the CommandParameter and the second the DBIndex, which is
            // converted to int for every call.
            ArrayList al = e.Argument as ArrayList;
            if (al[0].ToString() == "INV")
            {
                UpdateUIlabel("Modifying INV_DOCDETAILS");
                AlterINV(Convert.ToInt32(al[1]));
                UpdateUIlabel("Modifying INV_DOCDETAILS History");
                AlterINVHistory(Convert.ToInt32(al[1]));
            }
            else if (al[0].ToString() == "Acc")
            {
                UpdateUIlabel("Modifying ACC_DOCDETAILS");
                AlterACC(Convert.ToInt32(al[1]));
                UpdateUIlabel("Modifying ACC_DOCDETAILS History");
                AlterACCHISTORY(Convert.ToInt32(al[1]));
            }
            else if (al[0].ToString() == "Bill")
            {
                UpdateUIlabel("Modifying Billwise");
            }
        }
        /// <summary>
        /// Narrows the column types of ACC_DocDetails in the company database. Nonclustered indexes
        /// are disabled and constraint checks turned off first, each ALTER COLUMN then runs in turn
        /// with the label and bar updated, and the indexes are rebuilt at the end.
        /// </summary>
        private void  AlterACC(int Cind)
        {

                UpdateUIProgbarval();
                UpdateUIProglabel("Disabling Indexes ACC_DocDetails");
                AlterIndexex(Cind, "ACC_DocDetails", false);
                UpdateProgbar();
                long rowsaffected;
                // Each statement goes through ExecuteQuery on the company database; rowsaffected
                // is overwritten each time and its value is not read.
                string Query = "alter table ACC_DocDetails alter column DocID int";
                UpdateUIProglabel("MOdifying DOCID");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails alter column DocumentType tinyint";
                UpdateUIProglabel("MOdifying DocumentType");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails alter column VersionNo tinyint";
                UpdateUIProglabel("MOdifying VersionNo");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails alter column DocAbbr nvarchar(15)";
                UpdateUIProglabel("MOdifying DocAbbr");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails alter column DocDate int";
                UpdateUIProglabel("MOdifying DocDate");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails alter column DueDate int";
                UpdateUIProglabel("MOdifying DueDate");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails alter column ChequeDate int";
                UpdateUIProglabel("MOdifying ChequeDate");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails alter column ChequeMaturityDate int";
                UpdateUIProglabel("MOdifying ChequeMaturityDate");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails alter column ConvertedDate int";
                UpdateUIProglabel("MOdifying ConvertedDate");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails alter column BRS_Status smallint";
                UpdateUIProglabel("MOdifying BRS_Status");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails alter column PostRecurWithApproval tinyint";
                UpdateUIProglabel("MOdifying PostRecurWithApproval");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails alter column BillDate int";
                UpdateUIProglabel("MOdifying BillDate");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails alter column DocSeqNo smallint";
                UpdateUIProglabel("MOdifying DocSeqNo");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails alter column WorkFlowStatus smallint";
                UpdateUIProglabel("MOdifying WorkFlowStatus");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails alter column WorkFlowLevel tinyint";
                UpdateUIProglabel("MOdifying WorkFlowLevel");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails alter column RefCCID int";
                UpdateUIProglabel("MOdifying RefCCID");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails alter column DebitAccount int";
                UpdateUIProglabel("MOdifying DebitAccount");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails alter column CreditAccount int";
                UpdateUIProglabel("MOdifying CreditAccount");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails alter column CurrencyID int";
                UpdateUIProglabel("MOdifying CurrencyID");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                UpdateUIProglabel("Rebuild Indexes ACC_DocDetails");
                AlterIndexex(Cind, "ACC_DocDetails", true);
        }
        /// <summary>
        /// Same sequence as AlterACC, applied to ACC_DocDetails_History with the same columns and
        /// types.
        /// </summary>
        private void AlterACCHISTORY(int Cind)
        {

                UpdateUIProgbarval();
                UpdateUIProglabel("Disabling Indexes ACC_DocDetails_History");
                AlterIndexex(Cind, "ACC_DocDetails_History", false);
                UpdateProgbar();
                long rowsaffected;
                string Query = "alter table ACC_DocDetails_History alter column DocID int";
                UpdateUIProglabel("MOdifying DOCID");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails_History alter column DocumentType tinyint";
                UpdateUIProglabel("MOdifying DocumentType");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails_History alter column VersionNo tinyint";
                UpdateUIProglabel("MOdifying VersionNo");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails_History alter column DocAbbr nvarchar(15)";
                UpdateUIProglabel("MOdifying DocAbbr");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails_History alter column DocDate int";
                UpdateUIProglabel("MOdifying DocDate");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails_History alter column DueDate int";
                UpdateUIProglabel("MOdifying DueDate");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails_History alter column ChequeDate int";
                UpdateUIProglabel("MOdifying ChequeDate");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails_History alter column ChequeMaturityDate int";
                UpdateUIProglabel("MOdifying ChequeMaturityDate");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails_History alter column ConvertedDate int";
                UpdateUIProglabel("MOdifying ConvertedDate");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails_History alter column BRS_Status smallint";
                UpdateUIProglabel("MOdifying BRS_Status");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails_History alter column PostRecurWithApproval tinyint";
                UpdateUIProglabel("MOdifying PostRecurWithApproval");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails_History alter column BillDate int";
                UpdateUIProglabel("MOdifying BillDate");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails_History alter column DocSeqNo smallint";
                UpdateUIProglabel("MOdifying DocSeqNo");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails_History alter column WorkFlowStatus smallint";
                UpdateUIProglabel("MOdifying WorkFlowStatus");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails_History alter column WorkFlowLevel tinyint";
                UpdateUIProglabel("MOdifying WorkFlowLevel");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails_History alter column RefCCID int";
                UpdateUIProglabel("MOdifying RefCCID");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails_History alter column DebitAccount int";
                UpdateUIProglabel("MOdifying DebitAccount");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails_History alter column CreditAccount int";
                UpdateUIProglabel("MOdifying CreditAccount");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table ACC_DocDetails_History alter column CurrencyID int";
                UpdateUIProglabel("MOdifying CurrencyID");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                UpdateUIProglabel("Rebuild Indexes ACC_DocDetails_History");
                AlterIndexex(Cind, "ACC_DocDetails_History", true);
        }
        /// <summary>
        /// Same pattern for INV_DocDetails_History; the bar is reset again after the indexes are
        /// disabled and ends at 76.
        /// </summary>
        private void AlterINVHistory(int Cind)
        {

                UpdateUIProgbarval();
                UpdateUIProglabel("Disabling Indexes INV_DocDetails_History");
                AlterIndexex(Cind, "INV_DocDetails_History", false);
                UpdateUIProgbarval();
                long rowsaffected;
                string Query = "alter table INV_DocDetails_History alter column DocID int";
                UpdateUIProglabel("MOdifying DOCID");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails_History alter column DocumentType tinyint";
                UpdateUIProglabel("MOdifying DocumentType");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails_History alter column VoucherType smallint";
                UpdateUIProglabel("MOdifying VoucherType");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails_History alter column VersionNo tinyint";
                UpdateUIProglabel("MOdifying VersionNo");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails_History alter column DocAbbr nvarchar(15)";
                UpdateUIProglabel("MOdifying DocAbbr");
                ExecuteQuery(Cind, Query, out rowsaffected);
                Query = "alter table INV_DocDetails_History alter column DocDate int";
                UpdateUIProglabel("MOdifying DocDate");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails_History alter column DueDate int";
                UpdateUIProglabel("MOdifying DueDate");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails_History alter column BillDate int";
                UpdateUIProglabel("MOdifying BillDate");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails_History alter column LinkedFieldName nvarchar(20)";
                UpdateUIProglabel("MOdifying LinkedFieldName");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails_History alter column DocSeqNo smallint";
                UpdateUIProglabel("MOdifying DocSeqNo");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails_History alter column IsQtyFreeOffer int";
                UpdateUIProglabel("MOdifying IsQtyFreeOffer");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails_History alter column WorkFlowStatus smallint";
                UpdateUIProglabel("MOdifying WorkFlowStatus");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails_History alter column WorkFlowLevel tinyint";
                UpdateUIProglabel("MOdifying WorkFlowLevel");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails_History alter column RefCCID int";
                UpdateUIProglabel("MOdifying RefCCID");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails_History alter column ProductID int";
                UpdateUIProglabel("MOdifying ProductID");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails_History alter column Unit int";
                UpdateUIProglabel("MOdifying Unit");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails_History alter column DebitAccount int";
                UpdateUIProglabel("MOdifying DebitAccount");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails_History alter column CreditAccount int";
                UpdateUIProglabel("MOdifying CreditAccount");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails_History alter column BatchID int";
                UpdateUIProglabel("MOdifying BatchID");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails_History alter column CurrencyID int";
                UpdateUIProglabel("MOdifying CurrencyID");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                UpdateUIProglabel("Rebuild Indexes INV_DocDetails_History");
                AlterIndexex(Cind, "INV_DocDetails_History", true);
        }
        /// <summary>
        /// Same pattern for INV_DocDetails, which also narrows VoucherType, LinkedFieldName,
        /// IsQtyFreeOffer, LinkStatusID, ProductID, Unit, BatchID and Account1.
        /// </summary>
        private void AlterINV(int Cind)
        {

                UpdateUIProgbarval();
                UpdateUIProglabel("Disabling Indexes INV_DocDetails");
                AlterIndexex(Cind, "INV_DocDetails", false);
                UpdateProgbar();
                long rowsaffected;
                string Query = "alter table INV_DocDetails alter column DocID int";
                UpdateUIProglabel("MOdifying DOCID");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails alter column DocumentType tinyint";
                UpdateUIProglabel("MOdifying DocumentType");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails alter column VoucherType smallint";
                UpdateUIProglabel("MOdifying VoucherType");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails alter column VersionNo tinyint";
                UpdateUIProglabel("MOdifying VersionNo");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails alter column DocAbbr nvarchar(15)";
                UpdateUIProglabel("MOdifying DocAbbr");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails alter column DocDate int";
                UpdateUIProglabel("MOdifying DocDate");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails alter column DueDate int";
                UpdateUIProglabel("MOdifying DueDate");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails alter column BillDate int";
                UpdateUIProglabel("MOdifying BillDate");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails alter column LinkedFieldName nvarchar(20)";
                UpdateUIProglabel("MOdifying LinkedFieldName");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails alter column DocSeqNo smallint";
                UpdateUIProglabel("MOdifying DocSeqNo");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails alter column IsQtyFreeOffer int";
                UpdateUIProglabel("MOdifying IsQtyFreeOffer");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails alter column WorkFlowStatus smallint";
                UpdateUIProglabel("MOdifying WorkFlowStatus");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails alter column WorkFlowLevel tinyint";
                UpdateUIProglabel("MOdifying WorkFlowLevel");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails alter column RefCCID int";
                UpdateUIProglabel("MOdifying RefCCID");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails alter column LinkStatusID smallint";
                UpdateUIProglabel("MOdifying LinkStatusID");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails alter column ProductID int";
                UpdateUIProglabel("MOdifying ProductID");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails alter column Unit int";
                UpdateUIProglabel("MOdifying Unit");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails alter column DebitAccount int";
                UpdateUIProglabel("MOdifying DebitAccount");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails alter column CreditAccount int";
                UpdateUIProglabel("MOdifying CreditAccount");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails alter column BatchID int";
                UpdateUIProglabel("MOdifying BatchID");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails alter column Account1 int";
                UpdateUIProglabel("MOdifying Account1");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                Query = "alter table INV_DocDetails alter column CurrencyID int";
                UpdateUIProglabel("MOdifying CurrencyID");
                ExecuteQuery(Cind, Query, out rowsaffected);
                UpdateProgbar();
                UpdateUIProglabel("Rebuild Indexes INV_DocDetails");
                AlterIndexex(Cind, "INV_DocDetails", true);
        }
        /// <summary>
        /// Builds one T-SQL batch that switches constraint checking and every nonclustered index of
        /// a dbo table off or on. With Enable false and table T, it runs ALTER TABLE [dbo].[T]
        /// NOCHECK CONSTRAINT ALL and ALTER INDEX name ON [dbo].[T] DISABLE for each index; with
        /// Enable true, it uses CHECK and REBUILD instead. Index names go into a table variable
        /// with identity ids. The loop starts at the minimum id minus one, so every id from minimum
        /// to maximum is visited; with no indexes, both bounds are NULL and the loop never runs.
        /// </summary>
        private void AlterIndexex(int CompInd, string TableName, bool Enable)
        {
            long rowsaffected;
            string Query = @"declare @constname nvarchar(max),@sql nvarchar(max),@i int,@cnt int
                            declare @tab table(id  int identity(1,1),consname nvarchar(max))
 
                            ALTER TABLE [dbo].[" + TableName + ( Enable ? "] CHECK" : "] NOCHECK") + @" CONSTRAINT ALL
                           
                            insert into @tab
                            select distinct a.name from sys.indexes a
                            join sys.index_columns b on a.index_ID=b.index_ID
                            join sys.columns c on c.column_id=b.column_id
                            where c.object_id=object_id('" + TableName + @"') 
                             and b.object_id=a.object_id and b.object_id=c.object_id
                            and  type_desc='NONCLUSTERED'
                            select @i=min(id),@cnt=max(id) from @tab
                            set @i=@i-1
                            while(@i<@cnt)
                            BEGIN
	                            set @i=@i+1
	                            set @constname=''
	                            select @constname=consname from @tab where id=@i
	                            IF @constname<>''
	                            BEGIN
		
		                            set @sql='ALTER INDEX '+@constname+' ON [dbo].[" + TableName + (Enable ? "] REBUILD" : "] DISABLE") + @"'
		                            exec(@sql)
	                            END
                            END";
            // Runs against the company database through the ExecuteQuery wrapper below.
            ExecuteQuery(CompInd, Query, out rowsaffected);
        }

        /// <summary>
        /// Thin wrapper that sends a query and the session language to DBHandler.ExecuteQuery on
        /// the given database index, returning its message and passing its row count out.
        /// </summary>
        public string ExecuteQuery(int compind, string Query, out long RetVal)
        {
            Logger.InfoLog("Document:: Inside ExecuteQuery");
            DBHandler.DBHandler dbh = new DBHandler.DBHandler();
            ArrayList alParams = new ArrayList();
            alParams.Add(Query);
            alParams.Add(SessionManager.LanguageID);
            return dbh.ExecuteQuery(compind, alParams, out RetVal);
        }

        /// <summary>
        /// Calls UpdateAdminPwd on the central database for the chosen company. The central entry,
        /// value 0, is ignored, while ALL arrives as -1 unchanged. Success is shown only when
        /// exactly one row is reported.
        /// </summary>
        private void UpdateAdminPwd_Click(object sender, RoutedEventArgs e)
        {
            txtEncryptMsg.Text = string.Empty;

            if (cmbEncryptCompany.SelectedValue == null)
                return;

            if (Convert.ToInt32(cmbEncryptCompany.SelectedValue) == 0)
                return;

            DBHandler.DBHandler dbh = new DBHandler.DBHandler();

            long rowsAffected;
            ArrayList alParams = new ArrayList();
            alParams.Add(Convert.ToInt32(cmbEncryptCompany.SelectedValue));
            dbh.UpdateAdminPwd(0, alParams, out rowsAffected);
            if (rowsAffected == 1)
            {
                txtEncryptMsg.Text = "Updated Successfully";
            }
        }

        /// <summary>
        /// Encrypts stored passwords for one company or for all. The EMAILPWD button handles email
        /// passwords and any other CommandParameter handles login passwords. For each company, the
        /// rows are fetched with one EncryptUserPwd mode, encrypted locally into an XML list, and
        /// saved back with the next mode.
        /// </summary>
        private void EncryptCompanyPwd_Click(object sender, RoutedEventArgs rea)
        {
            txtEncryptMsg.Text = string.Empty;

            if (cmbEncryptCompany.SelectedValue == null)
                return;

            int compID = Convert.ToInt32(cmbEncryptCompany.SelectedValue);

            DBHandler.DBHandler dbh = new DBHandler.DBHandler();
            ArrayList alPrms = new ArrayList();

            List<int> lstCompanyIndex = new List<int>();
            // ALL expands to every combo item after the first, which includes the central entry:
            // items ALL(-1), central(0), A(3) and B(5) give the list 0, 3, 5.
            if (compID == -1)
            {
                List<ComboBoxItems> items = cmbEncryptCompany.ItemsSource as List<ComboBoxItems>;
                for (int i = 1; i < items.Count; i++)
                {
                    lstCompanyIndex.Add(Convert.ToInt32(items[i].Value));
                }
            }
            else
            {
                lstCompanyIndex.Add(compID);
            }
            // OriginalSource is the clicked element and is cast to Button, so the event is
            // expected to come straight from a button.
            Button btn = (Button)rea.OriginalSource;
            long rowsAffected;

            if (btn.CommandParameter.ToString() == "EMAILPWD")
            {
                foreach (int compIndex in lstCompanyIndex)
                {
                    // Mode 3, with the company index, fetches the users' email passwords.
                    alPrms.Clear();
                    alPrms.Add(3);
                    alPrms.Add("");
                    alPrms.Add(compIndex);
                    alPrms.Add(1);
                    DataSet res1 = dbh.EncryptUserPwd(0, alPrms, out rowsAffected);
                    if (rowsAffected == 1 && res1.Tables.Count > 0)
                    {
                        if (res1.Tables[0].Rows.Count > 0)
                        {
                            StringBuilder xmlData = new StringBuilder();
                            xmlData.Append("<XML>");
                            foreach (DataRow dr in res1.Tables[0].Rows)
                            {
                                xmlData.Append("<R ID='").Append(dr["UserID"].ToString()).Append("'");
                                // Empty values and values already starting with @ENC@ are written
                                // back as they are, so running the step again does not encrypt
                                // twice; other values are encrypted, XML-encoded and prefixed.
                                if (dr["Email1Password"].ToString().Length > 0 && !dr["Email1Password"].ToString().StartsWith("@ENC@"))
                                {
                                    xmlData.Append(" E1='@ENC@").Append(Util.EncodeXML(Util.EncryptString(dr["Email1Password"].ToString(), ""))).Append("'");
                                }
                                else
                                {
                                    xmlData.Append(" E1='").Append(dr["Email1Password"].ToString()).Append("'");
                                }
                                if (dr["Email2Password"].ToString().Length > 0 && !dr["Email2Password"].ToString().StartsWith("@ENC@"))
                                {
                                    xmlData.Append(" E2='@ENC@").Append(Util.EncodeXML(Util.EncryptString(dr["Email2Password"].ToString(), ""))).Append("'");
                                }
                                else
                                {
                                    xmlData.Append(" E2='").Append(dr["Email2Password"].ToString()).Append("'");
                                }
                                xmlData.Append("/>");
                            }
                            xmlData.Append("</XML>");
                            alPrms.Clear();
                            // Mode 4 saves the XML list; its rowsAffected replaces the fetch
                            // result for the message check below.
                            alPrms.Add(4);
                            alPrms.Add(xmlData.ToString());
                            alPrms.Add(compIndex);
                            alPrms.Add(1);
                            res1 = dbh.EncryptUserPwd(0, alPrms, out rowsAffected);
                        }
                        // When the fetch returned no users, rowsAffected is still the 1 from the
                        // fetch, so the success text appears although nothing was saved.
                        if (rowsAffected == 1)
                        {
                            txtEncryptMsg.Text = "Encrypted Successfully";
                        }
                    }
                    else if (res1.Tables.Count > 0 && res1.Tables[0].Rows.Count > 0)
                    {
                        // A failed fetch is logged with the server's message, which is shown only
                        // when a single company was chosen.
                        Logger.ErrorLog("EncryptCompanyPwd: Company=" + compIndex + ", " + res1.Tables[0].Rows[0]["ServerMessage"].ToString());
                        if (lstCompanyIndex.Count <= 1)
                        {
                            txtEncryptMsg.Text = res1.Tables[0].Rows[0]["ServerMessage"].ToString();
                        }
                    }
                }
            }

            else
            {
                foreach (int compIndex in lstCompanyIndex)
                {
                    alPrms.Clear();
                    // Mode 1 fetches login passwords and mode 2 saves them.
                    alPrms.Add(1);
                    alPrms.Add("");
                    alPrms.Add(compIndex);
                    alPrms.Add(1);
                    DataSet res = dbh.EncryptUserPwd(0, alPrms, out rowsAffected);
                    if (rowsAffected == 1 && res.Tables.Count > 0)
                    {
                        if (res.Tables[0].Rows.Count > 0)
                        {
                            StringBuilder xmlData = new StringBuilder();
                            xmlData.Append("<XML>");
                            foreach (DataRow dr in res.Tables[0].Rows)
                            {
                                xmlData.Append("<R ID=\"").Append(dr["UserID"].ToString()).Append("\"");
                                // Each login password is encrypted with the user's own name as the
                                // passphrase; the attributes in this list use double quotes.
                                xmlData.Append(" Pwd=\"").Append(Util.EncodeXML(Util.EncryptString(dr["Password"].ToString(), dr["UserName"].ToString()))).Append("\"/>");
                            }
                            xmlData.Append("</XML>");
                            alPrms.Clear();
                            alPrms.Add(2);
                            alPrms.Add(xmlData.ToString());
                            alPrms.Add(compIndex);
                            alPrms.Add(1);
                            res = dbh.EncryptUserPwd(0, alPrms, out rowsAffected);
                        }
                        if (rowsAffected == 1)
                        {
                            txtEncryptMsg.Text = "Encrypted Successfully";
                        }
                    }
                    else if (res.Tables.Count > 0 && res.Tables[0].Rows.Count > 0)
                    {
                        Logger.ErrorLog("EncryptCompanyPwd: Company=" + compIndex + ", " + res.Tables[0].Rows[0]["ServerMessage"].ToString());
                        if (lstCompanyIndex.Count <= 1)
                        {
                            txtEncryptMsg.Text = res.Tables[0].Rows[0]["ServerMessage"].ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles both confirmation buttons. Ok empties ADM_Scripts, reloads every AppData script,
        /// re-reads the company list through GetUserDetails and rebinds; the other button just
        /// hides the prompt. Any exception shows a failure text.
        /// </summary>
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (((Button)sender).CommandParameter.ToString() == "Ok")
                {
                    ArrayList alParams;
                    DBHandler.DBHandler dbh = new DBHandler.DBHandler();
                    alParams = new ArrayList();
                    string ro;
                    dbh.ExecuteScript(0, "truncate table ADM_Scripts", out ro);
                    InsertScripts(0);
                    alParams.Add(UserName);
                    alParams.Add(1);
                    long rowsAffected;
                    // GetUserDetails returns the company list as its second table, the same table
                    // the delete completion handler rebinds.
                    DataSet ds = dbh.GetUserDetails(0, alParams, out rowsAffected);
                    BindData(ds.Tables[1]);
                    lblMessage.Text = "Scripts Updated Successfully.";
                    MessageButtons.Visibility = Visibility.Collapsed;
                }
                else
                {
                    lblMessage.Text = string.Empty;
                    MessageButtons.Visibility = Visibility.Collapsed;
                }
            }
            catch
            {
                lblMessage.Text = "Scripts Updation failed.";
            }
        }
        #region OfflineProcess
        /// <summary>
        /// Backing field for the status text bound in the offline tab.
        /// </summary>
        private string _OfflineMessage;
        /// <summary>
        /// The setter raises PropertyChanged only when the text actually changes; the offline
        /// worker sets it from its own thread.
        /// </summary>
        public string OfflineMessage
        {
            get
            {
                return _OfflineMessage;
            }
            set
            {
                if (_OfflineMessage != value)
                {
                    _OfflineMessage = value;
                    OnPropertyChanged("OfflineMessage");
                }
            }
        }
        /// <summary>
        /// Created on the first click and reused afterwards, so its handlers are attached only
        /// once.
        /// </summary>
        private BackgroundWorker offlineWorker;
        
        /// <summary>
        /// Converts the chosen company database to offline form after a Yes/No prompt; the tab
        /// control stays disabled until the worker finishes.
        /// </summary>
        private void Offline_Click(object sender, RoutedEventArgs e)
        {
            OfflineMessage = string.Empty;
            if (cmbOfflineCompany.SelectedValue == null)
                return;
            if (offlineWorker == null)
            {
                offlineWorker = new BackgroundWorker();
                offlineWorker.DoWork += new DoWorkEventHandler(offlineWorker_DoWork);
                offlineWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(offlineWorker_RunWorkerCompleted);
            }

            if (MessageBox.Show("Do you really want to convert to offline database, It is an un reversable process.", "Confirm", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                tabs.IsEnabled = false;
                OfflineMessage = "Conversion Started, Please wait..";
                // The company's DBIndex is passed as the worker argument.
                offlineWorker.RunWorkerAsync(cmbOfflineCompany.SelectedValue);
            }
        }

        /// <summary>
        /// Mode 1 with an empty table name returns the list of tables to convert. Mode 2 is then
        /// called once per table with its dbo-qualified name, and an rr at or below zero counts as
        /// a failure. Progress reads, for example, Executing Table : 2 off 10, Failure: 1.
        /// </summary>
        void offlineWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (sender != null)
            {
                string Culture = "en-US";
                System.Globalization.CultureInfo ci;
                ci = new System.Globalization.CultureInfo(Culture);
                System.Threading.Thread.CurrentThread.CurrentCulture = ci;
            }
            ArrayList alPrms = new ArrayList();
            // The conversion calls run against the company's own database index.
            int CompanyIndex = Convert.ToInt32(e.Argument);
            DBHandler.DBHandler dbh = new DBHandler.DBHandler();
            alPrms.Clear();
            alPrms.Add(1);
            alPrms.Add(@"");
            long rr;
            DataSet ds = dbh.ConvertOfflineCompany(CompanyIndex, alPrms, out rr);
            if (rr == 1)
            {
                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    // The same parameter list is reused: slot 0 switches to mode 2 and slot 1
                    // takes each table name.
                    alPrms[0] = 2;
                    int ind = 1;
                    int failure = 0;
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        OfflineMessage = "Executing Table : " + ind + " off " + ds.Tables[0].Rows.Count;
                        alPrms[1] = "dbo." + dr["TableName"].ToString();
                        dbh.ConvertOfflineCompany(CompanyIndex, alPrms, out rr);
                        if (rr <= 0)
                        {
                            failure++;
                            Logger.DebugLog("Error for table : " + dr["TableName"].ToString());
                        }
                        if (failure > 0)
                        {
                            OfflineMessage += ", Failure: " + failure;
                        }
                        ind++;
                    }
                    // Zero failures gives the success text; otherwise the count is reported, for
                    // example Un able to convert 2 table(s).
                    if (failure == 0)
                        OfflineMessage = "Converted Successfully.";
                    else
                        OfflineMessage = "Un able to convert " + failure + " table(s)";
                }
                else
                {
                    OfflineMessage = "No tables found to convert.";
                }
            }
            else
            {
                OfflineMessage = "Error in conversion.";
            }
        }

        /// <summary>
        /// Re-enables the tabs whether or not the conversion succeeded.
        /// </summary>
        void offlineWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            tabs.IsEnabled = true;
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the named property when there are subscribers.
        /// </summary>
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        #endregion

        /// <summary>
        /// SelectionChanged is a bubbling routed event, so selection changes in combos and lists
        /// inside the tabs also arrive here; that is why the checks read the header of
        /// tabs.SelectedItem rather than the event source.
        /// </summary>
        private void tabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tabs.SelectedItem != null && ((TabItem)tabs.SelectedItem).Header.ToString() == "License")
            {
                // The License tab's data is refreshed whenever this handler runs with that tab
                // selected.
                LicenseTabObject.RefreshData();
            }
            // The patch list is loaded only once; Tag on cmbPatchVersions marks that the load has
            // happened.
            if (tabs.SelectedItem != null && ((TabItem)tabs.SelectedItem).Header.ToString() == "Remote Kit" && cmbPatchVersions.Tag == null)
            {
                cmbPatchVersions.Tag = "1";
                ArrayList alParams = new ArrayList();
                // SetPatch mode 1, with empty version and details, lists the registered patch
                // versions.
                alParams.Add(1);
                alParams.Add("");
                alParams.Add("");
                alParams.Add(UserName);
                alParams.Add(1);
                long rowsAffected;
                DBHandler.DBHandler dbh = new DBHandler.DBHandler();
                DataSet ds = dbh.SetPatch(0, alParams, out rowsAffected);
                cmbPatchVersions.ItemsSource = ds.Tables[0].DefaultView;
                // The view is sorted by intVersion descending, but the first row of the table
                // itself is selected, which follows the order the database returned.
                ds.Tables[0].DefaultView.Sort = "intVersion desc";
                if (ds.Tables[0].Rows.Count > 0)
                {
                    cmbPatchVersions.SelectedValue = ds.Tables[0].Rows[0]["Version"].ToString();
                    RefreshPathFiles();
                }
            }
        }

        /// <summary>
        /// Uploads a patch. It copies the chosen files into a PATCH_&lt;version&gt; folder under
        /// the upload path, zips that folder next to it, and registers the version and file list
        /// through SetPatch mode 2.
        /// </summary>
        private void PatchUpload_Click(object sender, RoutedEventArgs e)
        {
            Dp.Text = "";
            if (string.IsNullOrWhiteSpace(txtPatchUploadPath.Text))
            {
                Dp.Text = "Please Select \"Patch Upload Path\"";
                txtPatchUploadPath.Focus();
                return;
            }
            if (!Directory.Exists(txtPatchUploadPath.Text))
            {
                Dp.Text = "Please Select Valid \"Patch Upload Path\"";
                txtPatchUploadPath.Focus();
                return;
            }
            // Keys 1 to 5 name the file boxes and appear in the error text when a file is missing.
            Dictionary<string, string> dicPatchFiles = new Dictionary<string, string>();

            if (!string.IsNullOrWhiteSpace(txtPatchFile1.Text))
            {
                dicPatchFiles.Add("1", txtPatchFile1.Text);
            }
            if (!string.IsNullOrWhiteSpace(txtPatchFile2.Text))
            {
                dicPatchFiles.Add("2", txtPatchFile2.Text);
            }
            if (!string.IsNullOrWhiteSpace(txtPatchFile3.Text))
            {
                dicPatchFiles.Add("3", txtPatchFile3.Text);
            }
            if (!string.IsNullOrWhiteSpace(txtPatchFile4.Text))
            {
                dicPatchFiles.Add("4", txtPatchFile4.Text);
            }
            if (!string.IsNullOrWhiteSpace(txtPatchFile5.Text))
            {
                dicPatchFiles.Add("5", txtPatchFile5.Text);
            }
            if (dicPatchFiles.Count == 0)
            {
                Dp.Text = "Please Select Atleast One \"Patch File\"";
                return;
            }

            // For upload path D:\Kits and version 5.3.1, the folder is D:\Kits\PATCH_5.3.1 and the
            // archive is D:\Kits\PATCH_5.3.1.zip.
            string pathUpload = System.IO.Path.Combine(txtPatchUploadPath.Text.Trim(), "PATCH_" + txtPatchVersionNo.Text.Trim());

            StringBuilder sbPatchDetails = new StringBuilder();
            sbPatchDetails.Append("<XML>");

            // Files are checked one by one inside the copy loop, so any files before a missing one
            // are already copied when the method returns with an error.
            foreach (string key in dicPatchFiles.Keys)
            {
                if (!File.Exists(dicPatchFiles[key]))
                {
                    Dp.Text = "Please Select Valid File @ \"Patch File " + key + "\"";
                    return;
                }
                FileInfo f = new FileInfo(dicPatchFiles[key]);
                if (!Directory.Exists(pathUpload))
                {
                    Directory.CreateDirectory(pathUpload);
                }
                string destFile = System.IO.Path.Combine(pathUpload, f.Name);
                // An existing copy of the same file is overwritten.
                f.CopyTo(destFile,true);
                sbPatchDetails.Append("<File>");
                sbPatchDetails.Append("<Name>").Append(f.Name).Append("</Name>");
                sbPatchDetails.Append("<Size>").Append(f.Length).Append("</Size>");
                // The pattern dd/MMM/yyyy hh:mm:ss tt uses the current culture's month
                // abbreviation and AM/PM marker.
                sbPatchDetails.Append("<ModifiedDate>").Append(f.LastWriteTime.ToString("dd/MMM/yyyy hh:mm:ss tt")).Append("</ModifiedDate>");
                sbPatchDetails.Append("</File>");
            }
            sbPatchDetails.Append("</XML>");
            string err = "";
            // A zipping failure shows its error text and skips registration.
            if (!new ZipUtil().ZipOnly(pathUpload, pathUpload + ".zip", ref err))
            {
                Dp.Text = err;
                return;
            }

            ArrayList alParams = new ArrayList();
            alParams.Add(2);
            alParams.Add(txtPatchVersionNo.Text.Trim());
            alParams.Add(sbPatchDetails.ToString());
            alParams.Add(UserName);
            alParams.Add(1);
            long rowsAffected;
            DBHandler.DBHandler dbh = new DBHandler.DBHandler();
            dbh.SetPatch(0, alParams, out rowsAffected);
            if (rowsAffected > 0)
            {
                Dp.Text = "PATCH Uploaded Successfully";

                DataView vw = (DataView)cmbPatchVersions.ItemsSource;
                // After a successful save, the version is added to the local list if missing, with
                // intVersion taken from its dot-less text, so 5.3.1 becomes 531; the values are
                // given positionally, version first.
                if (vw.Table.Select("Version='" + txtPatchVersionNo.Text.Trim() + "'").Length == 0)
                {
                    vw.Table.Rows.Add(txtPatchVersionNo.Text.Trim(), Convert.ToInt32(txtPatchVersionNo.Text.Trim().Replace(".", "")));
                }

                // Setting SelectedValue fires SelectionChanged, which refreshes the file list; the
                // explicit call below also covers the case where this version was already
                // selected.
                cmbPatchVersions.SelectedValue = txtPatchVersionNo.Text.Trim();
                if (cmbPatchVersions.SelectedValue != null && cmbPatchVersions.SelectedValue.ToString() == txtPatchVersionNo.Text.Trim())
                {
                    RefreshPathFiles();
                }
            }
            else
            {
                // SetPatch reports -20 when the version is unknown to the database.
                if (rowsAffected == -20)
                {
                    Dp.Text = "Version No Not Found";
                }
                else
                {
                    Dp.Text = "Error in PATCH Uploade";
                }
            }
        }

        /// <summary>
        /// The button's CommandParameter names the target box: the upload path gets a folder dialog
        /// and the five patch boxes get a file dialog. The chosen text goes into the box with the
        /// caret at its end.
        /// </summary>
        private void PatchFileUpload_Click(object sender, RoutedEventArgs e)
        {
            Dp.Text = "";
            if (((Button)sender).CommandParameter.ToString() == "txtPatchUploadPath")
            {
                System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    txtPatchUploadPath.Text = dlg.SelectedPath;
                    txtPatchUploadPath.CaretIndex = txtPatchUploadPath.Text.Length;
                    txtPatchUploadPath.Focus();
                }
            }
            else
            {
                System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
                if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    TextBox txtSelFile = null;
                    switch (((Button)sender).CommandParameter.ToString())
                    {
                        case "txtPatchFile1": txtSelFile = txtPatchFile1; break;
                        case "txtPatchFile2": txtSelFile = txtPatchFile2; break;
                        case "txtPatchFile3": txtSelFile = txtPatchFile3; break;
                        case "txtPatchFile4": txtSelFile = txtPatchFile4; break;
                        case "txtPatchFile5": txtSelFile = txtPatchFile5; break;
                    }
                    txtSelFile.Text = openFileDialog1.FileName;
                    txtSelFile.CaretIndex = txtSelFile.Text.Length;
                    txtSelFile.Focus();
                }
            }
        }

        /// <summary>
        /// Refreshes the file list for the chosen version; a null selection, as when the list is
        /// cleared, is ignored.
        /// </summary>
        private void cmbPatchVersions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbPatchVersions.SelectedValue != null)
                RefreshPathFiles();
        }

        /// <summary>
        /// Deletes the selected patch. SetPatch mode 3 removes the record, then the
        /// PATCH_&lt;version&gt; folder and its zip are deleted under the upload path, the entry
        /// leaves the version list, and the first remaining version is selected.
        /// </summary>
        private void PatchDelete_Click(object sender, RoutedEventArgs e)
        {
            if (cmbPatchVersions.SelectedValue != null)
            {
                if (string.IsNullOrWhiteSpace(txtPatchUploadPath.Text))
                {
                    Dp.Text = "Please Select \"Patch Upload Path\"";
                    txtPatchUploadPath.Focus();
                    return;
                }
                if (!Directory.Exists(txtPatchUploadPath.Text))
                {
                    Dp.Text = "Please Select Valid \"Patch Upload Path\"";
                    txtPatchUploadPath.Focus();
                    return;
                }
                ArrayList alParams = new ArrayList();
                alParams.Add(3);
                alParams.Add(cmbPatchVersions.SelectedValue.ToString());
                alParams.Add("");
                alParams.Add(UserName);
                alParams.Add(1);
                long rowsAffected;
                DBHandler.DBHandler dbh = new DBHandler.DBHandler();
                dbh.SetPatch(0, alParams, out rowsAffected);
                if (rowsAffected > 0)
                {
                    // File-system errors, such as a folder that is already gone, are ignored once
                    // the database record is removed.
                    try
                    {
                        string patchDir = System.IO.Path.Combine(txtPatchUploadPath.Text.Trim(), "PATCH_" + cmbPatchVersions.SelectedValue.ToString());
                        Directory.Delete(patchDir, true);
                        patchDir += ".zip";
                        File.Delete(patchDir);

                    }
                    catch
                    {
                    }
                    // The row is removed from the view's table, so the combo drops it at once.
                    if (cmbPatchVersions.SelectedItem is DataRowView)
                    {
                        DataView vw = (DataView)cmbPatchVersions.ItemsSource;
                        vw.Table.Rows.Remove(((DataRowView)cmbPatchVersions.SelectedItem).Row);
                        if (vw.Count > 0)
                        {
                            cmbPatchVersions.SelectedValue = vw[0]["Version"].ToString();
                            RefreshPathFiles();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// SetPatch mode 4 returns the files registered for the selected version; callers make sure
        /// a version is selected first.
        /// </summary>
        private void RefreshPathFiles()
        {
            ArrayList alParams = new ArrayList();
            alParams.Add(4);
            alParams.Add(cmbPatchVersions.SelectedValue.ToString());
            alParams.Add("");
            alParams.Add(UserName);
            alParams.Add(1);
            long rowsAffected;
            DBHandler.DBHandler dbh = new DBHandler.DBHandler();
            DataSet ds = dbh.SetPatch(0, alParams, out rowsAffected);
            lstPatchFiles.ItemsSource = ds.Tables[0].DefaultView;
        }

        /// <summary>
        /// Opens the VAT admin window. It reads the VAT version, runs that module's scripts and
        /// reloads its script table from that version as a dot-less number, then shows the VAT
        /// window modally with this window's company table and user while this one is hidden.
        /// </summary>
        private void btnVAT_Click(object sender, RoutedEventArgs e)
        {
            string version;
            DORDARIA.VAT.VATModel.VersionNo = DORDARIA.VAT.VATModel.GetVersion(out version);
            // An empty version means the database could not be read, so nothing else runs.
            if (DORDARIA.VAT.VATModel.VersionNo.Length == 0)
            {
                MessageBox.Show("Error In DB");
                return;
            }

            this.Hide();
            try
            {
                DORDARIA.VAT.VATModel.ExecuteScripts(Convert.ToDouble(DORDARIA.VAT.VATModel.VersionNo.Replace(".", "")));
                DORDARIA.VAT.VATModel.InsertScripts(Convert.ToDouble(DORDARIA.VAT.VATModel.VersionNo.Replace(".", "")), false);
                DORDARIA.VAT.AdminOptions AdminOptions5 = new DORDARIA.VAT.AdminOptions();
                AdminOptions5.CompanyListdt = CompanyListdt;
                AdminOptions5.UserName = UserName;
                AdminOptions5.UserID = UserID;
                AdminOptions5.ShowDialog();
            }
            catch (Exception ex)
            {
                // Errors are logged, and this window is shown again either way.
                Logger.ErrorLog("VAT:" + ex.Message);
            }
            this.Show();
        }

        /// <summary>
        /// Same flow as btnVAT_Click, for the GST module.
        /// </summary>
        private void btnGST_Click(object sender, RoutedEventArgs e)
        {
            DORDARIA.GST.GSTModel.VersionNo = DORDARIA.GST.GSTModel.GetVersion();
            if (DORDARIA.GST.GSTModel.VersionNo.Length == 0)
            {
                MessageBox.Show("Error In DB");
                return;
            }

            this.Hide();
            try
            {
                DORDARIA.GST.GSTModel.ExecuteScripts(Convert.ToDouble(DORDARIA.GST.GSTModel.VersionNo.Replace(".", "")));
                DORDARIA.GST.GSTModel.InsertScripts(Convert.ToDouble(DORDARIA.GST.GSTModel.VersionNo.Replace(".", "")));
                DORDARIA.GST.GSTAdminOptions AdminOptions5 = new DORDARIA.GST.GSTAdminOptions();
                AdminOptions5.CompanyListdt = CompanyListdt;
                AdminOptions5.UserName = UserName;
                AdminOptions5.UserID = UserID;
                AdminOptions5.ShowDialog();
            }
            catch (Exception ex)
            {
                Logger.ErrorLog("GST:" + ex.Message);
            }
            this.Show();
        }
        /// <summary>
        /// Encrypts the stored procedures of one company database through SMO, connecting with the
        /// SQL login from the config file. Any exception is swallowed, so a failure here never
        /// stops the version upgrade that calls it.
        /// </summary>
        private void EncryptSP(string DBIndex)
        {
            try
            {
                // Company databases are named DORDARIA2C followed by the DBIndex, for example
                // DBIndex 7 gives DORDARIA2C7.
                string cmpName = "DORDARIA2C" + DBIndex;

                ServerConnection con = new ServerConnection();
                con.LoginSecure = false;
                con.ServerInstance = ConfigurationManager.AppSettings["DBServer"];
                // The method returns without changes when the configured server matches one of the
                // listed instance names, compared in upper case.
                if (con.ServerInstance.ToUpper() == @"192.168.1.144\SQL2008R2FULL" || con.ServerInstance.ToUpper() == @"192.168.1.132\SQL2019,2019" || con.ServerInstance.ToUpper() == @"DBSERVER.EXAMPLE\SQL2019,2019" || con.ServerInstance.ToUpper() == @"192.168.1.133\SQL2022,2022")
                    return;
                con.Login = ConfigurationManager.AppSettings["DBUserID"];
                // A DBPasswordEncrypted value of 1 means the stored password is encrypted and must
                // be decrypted first.
                if (ConfigurationManager.AppSettings["DBPasswordEncrypted"] == "1")
                {
                    con.Password = Util.DecryptString(ConfigurationManager.AppSettings["DBPassword"], "");
                }
                else
                {
                    con.Password = ConfigurationManager.AppSettings["DBPassword"];
                }

                Server svr = new Server();

                //try to connect to the server
                try
                {
                    svr = new Server(con);

                    if (svr == null)
                    {
                        Logger.ErrorLog("Encrypt SP: Server details entered are wrong");
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Logger.ErrorLog("Encrypt SP ERROR: Server details entered are wrong", ex);
                    return;
                }

                Database db = new Database();

                //try to load the DB and see if it's valid on this server
                try
                {
                    // A database missing from the server is logged and ends the method.
                    db = svr.Databases[cmpName];
                    if (db == null)
                    {
                        Logger.ErrorLog("Encrypt SP: Database does not exist on the current server[" + cmpName + "]");
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Logger.ErrorLog("Encrypt SP ERROR: Database does not exist on the current server[" + cmpName + "].", ex);
                    return;
                }



                // Procedures that are system objects, already encrypted, or named with the spext_
                // prefix in any letter case are left as they are.
                for (int i = 0; i < db.StoredProcedures.Count; i++)
                {
                    StoredProcedure sp = db.StoredProcedures[i];
                    if (!sp.IsSystemObject && !sp.IsEncrypted && !sp.Name.ToLower().StartsWith("spext_"))
                    {
                        // TextMode is turned off so IsEncrypted can be set, then turned back on
                        // before Alter. An Alter failure on one procedure is ignored and the loop
                        // moves on.
                        sp.TextMode = false;
                        sp.IsEncrypted = true;
                        sp.TextMode = true;
                        try
                        {
                            sp.Alter();
                        }
                        catch
                        {

                        }
                        sp = null;
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        #region License tab

        /// <summary>
        /// A change of license company is passed to LicenseTabObject, which reloads its own data.
        /// </summary>
        private void cmbLicenceCompany_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LicenseTabObject.OnCompanyChange();
        }
        #endregion

        /// <summary>
        /// Reads the five add-on versions of the chosen company and sets each label and button
        /// caption: a dot-less version above zero reads Upgrade, otherwise Enable. For example, 0.0
        /// gives 00, which is 0, so Enable; 1.2 gives 12, so Upgrade.
        /// </summary>
        private void cmbCompanyAddOn_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItems selItm = (ComboBoxItems)cmbCompanyAddOn.SelectedItem;
            if (selItm != null)
            {
                DataSet ds = GetFMVersion(selItm.Value);
                // A null result leaves that add-on's label and caption as they were for the
                // previous company.
                if (ds != null)
                {
                    lblFMVersion.Text = ds.Tables[0].Rows[0]["VersionNo"].ToString();
                    if (Convert.ToInt32(lblFMVersion.Text.Replace(".", "")) > 0)
                        btnFMUpdate.Content = "Upgrade Facility Management";
                    else
                        btnFMUpdate.Content = "Enable Facility Management";
                }
                ds = GetMRP2Version(selItm.Value);
                if (ds != null)
                {
                    lblMRP2Version.Text = ds.Tables[0].Rows[0]["VersionNo"].ToString();
                    if (Convert.ToInt32(lblMRP2Version.Text.Replace(".", "")) > 0)
                        btnMrp2Update.Content = "Upgrade MRP-II";
                    else
                        btnMrp2Update.Content = "Enable MRP-II";
                }
                ds = GetVpVersion(selItm.Value);
                if (ds != null)
                {
                    lblVPVersion.Text = ds.Tables[0].Rows[0]["VersionNo"].ToString();
                    if (Convert.ToInt32(lblVPVersion.Text.Replace(".", "")) > 0)
                        btnVPUpdate.Content = "Upgrade Vendor Portal";
                    else
                        btnVPUpdate.Content = "Enable Vendor Portal";
                }
                ds = GetBiddingVersion(selItm.Value);
                if (ds != null)
                {
                    lblBiddingVersion.Text = ds.Tables[0].Rows[0]["VersionNo"].ToString();
                    if (Convert.ToInt32(lblBiddingVersion.Text.Replace(".", "")) > 0)
                        btnBiddingUpdate.Content = "Upgrade Bidding";
                    else
                        btnBiddingUpdate.Content = "Enable Bidding";
                }
                ds = GetResourceManagementVersion(selItm.Value);
                if (ds != null)
                {
                    lblResourcePlanningVersion.Text = ds.Tables[0].Rows[0]["VersionNo"].ToString();
                    if (Convert.ToInt32(lblResourcePlanningVersion.Text.Replace(".", "")) > 0)
                        btnResourcePlanningUpdate.Content = "Upgrade Resource Management";
                    else
                        btnResourcePlanningUpdate.Content = "Enable Resource Management";
                }
            }
        }

        /// <summary>
        /// Runs the add-on scripts above the version shown in the label and, on success, shows the
        /// new version and caption. The label must therefore hold the company's current version,
        /// which cmbCompanyAddOn_SelectionChanged sets.
        /// </summary>
        private void btnEnableFM_Click(object sender, RoutedEventArgs e)
        {
            ComboBoxItems selItm = (ComboBoxItems)cmbCompanyAddOn.SelectedItem;
            if (selItm != null)
            {
                string version;
                if (ExecuteScripts_FM(selItm.Value, lblFMVersion.Text, out version))
                {
                    lblFMVersion.Text = version;
                    if (Convert.ToInt32(version.Replace(".", "")) > 0)
                        btnFMUpdate.Content = "Upgrade Facility Management";
                    else
                        btnFMUpdate.Content = "Enable Facility Management";
                    lblMessageAddOns.Text = "Saved Successfully";
                }
                else
                {
                    lblMessageAddOns.Text = "Error in saving";
                }
            }
            else
            {
                lblMessageAddOns.Text = "Select Copmany.";
            }
        }

        /// <summary>
        /// Same flow as btnEnableFM_Click, for the Vendor Portal scripts and label.
        /// </summary>
        private void btnVP_Click(object sender, RoutedEventArgs e)
        {
            ComboBoxItems selItm = (ComboBoxItems)cmbCompanyAddOn.SelectedItem;
            if (selItm != null)
            {
                string version;
                if (ExecuteScripts_VP(selItm.Value, lblVPVersion.Text, out version))
                {
                    lblVPVersion.Text = version;
                    if (Convert.ToInt32(version.Replace(".", "")) > 0)
                        btnVPUpdate.Content = "Upgrade Vendor Portal";
                    else
                        btnVPUpdate.Content = "Enable Vendor Portal";
                    lblMessageAddOns.Text = "Saved Successfully";
                }
                else
                {
                    lblMessageAddOns.Text = "Error in saving";
                }
            }
            else
            {
                lblMessageAddOns.Text = "Select Copmany.";
            }
        }

        /// <summary>
        /// Same flow as btnEnableFM_Click, for the MRP-II scripts and label.
        /// </summary>
        private void btnEnableMRP2_Click(object sender, RoutedEventArgs e)
        {
            ComboBoxItems selItm = (ComboBoxItems)cmbCompanyAddOn.SelectedItem;
            if (selItm != null)
            {
                string version;
                if (ExecuteScripts_MRP2(selItm.Value, lblMRP2Version.Text, out version))
                {
                    lblMRP2Version.Text = version;
                    if (Convert.ToInt32(version.Replace(".", "")) > 0)
                        btnMrp2Update.Content = "Upgrade MRP-II";
                    else
                        btnMrp2Update.Content = "Enable MRP-II";
                    lblMessageAddOns.Text = "Saved Successfully";
                }
                else
                {
                    lblMessageAddOns.Text = "Error in saving";
                }
            }
            else
            {
                lblMessageAddOns.Text = "Select Copmany.";
            }
        }

        /// <summary>
        /// Reads the VPVersion preference from the company database, defaulting to 0.0 when it is
        /// absent. The result counts only when it has exactly one row with a VersionNo column;
        /// otherwise null is returned.
        /// </summary>
        public DataSet GetVpVersion(string DBIndex)
        {
            ArrayList alParameters = new ArrayList();
            // DBIndex goes through Convert.ToInt32 before it is placed in the USE statement, so
            // only a number reaches the SQL text.
            alParameters.Add(@" Use DORDARIA2C" + Convert.ToInt32(DBIndex) + @"
                    declare @OldVersion nvarchar(20)
                    set @OldVersion=(select Value from adm_globalpreferences with(nolock) where Name='VPVersion')
                    if @OldVersion is null
                        set @OldVersion='0.0'
                    select @OldVersion VersionNo");
            alParameters.Add(SessionManager.UserID);
            alParameters.Add(SessionManager.LanguageID);
            DBHandler.DBHandler dbh = new DBHandler.DBHandler();
            DataSet dsClients = dbh.GetDataSet(Convert.ToInt32(DBIndex), alParameters);
            if (dsClients != null && dsClients.Tables.Count > 0 && dsClients.Tables[0].Columns.Contains("VersionNo") && dsClients.Tables[0].Rows.Count == 1)
            {
                return dsClients;
            }
            return null;
        }

        /// <summary>
        /// Same as GetVpVersion, for the MRPIIVersion preference.
        /// </summary>
        public DataSet GetMRP2Version(string DBIndex)
        {
            ArrayList alParameters = new ArrayList();
            alParameters.Add(@" Use DORDARIA2C" + Convert.ToInt32(DBIndex) + @"
                    declare @OldVersion nvarchar(20)
                    set @OldVersion=(select Value from adm_globalpreferences with(nolock) where Name='MRPIIVersion')
                    if @OldVersion is null
                        set @OldVersion='0.0'
                    select @OldVersion VersionNo");
            alParameters.Add(SessionManager.UserID);
            alParameters.Add(SessionManager.LanguageID);
            DBHandler.DBHandler dbh = new DBHandler.DBHandler();
            DataSet dsClients = dbh.GetDataSet(Convert.ToInt32(DBIndex), alParameters);
            if (dsClients != null && dsClients.Tables.Count > 0 && dsClients.Tables[0].Columns.Contains("VersionNo") && dsClients.Tables[0].Rows.Count == 1)
            {
                return dsClients;
            }
            return null;
        }

        /// <summary>
        /// Applies Vendor Portal scripts to one company database in a single transaction.
        /// Subfolders of VendorPortal beside the executable whose names parse as versions are
        /// visited in version order; each folder above strOldVersion has its script files run in
        /// name order, and strVersion ends as the highest such folder. Any failure rolls everything
        /// back and returns false.
        /// </summary>
        public bool ExecuteScripts_VP(string CompanyIndex, string strOldVersion, out string strVersion)
        {
            string sScript;
            int cntVersion = 0;
            // The password is appended last, after decryption by DecryptString when
            // DBPasswordEncrypted is 1.
            string connectionstring = "Data Source=" + ConfigurationManager.AppSettings["DBServer"] + ";Initial Catalog=DORDARIA2C" + CompanyIndex + ";Persist Security Info=True;User ID=" + ConfigurationManager.AppSettings["DBUserID"] + ";Password=";
            if (ConfigurationManager.AppSettings["DBPasswordEncrypted"] == "1")
            {
                connectionstring += DecryptString(ConfigurationManager.AppSettings["DBPassword"], "");
            }
            else
            {
                connectionstring += ConfigurationManager.AppSettings["DBPassword"];
            }
            // strVersion starts as the old version and only moves when a newer folder is entered.
            strVersion = strOldVersion;
            string strphysicalPath = AppDomain.CurrentDomain.BaseDirectory;
            System.Data.SqlClient.SqlConnection Conn = new System.Data.SqlClient.SqlConnection(connectionstring);

            System.Data.SqlClient.SqlCommand Comm = new System.Data.SqlClient.SqlCommand();
            // The connection opens before the try, so a failure to connect reaches the caller as
            // an exception rather than as a false result.
            Conn.Open();
            System.Data.SqlClient.SqlTransaction Trans = Conn.BeginTransaction();
            try
            {
                Comm.Connection = Conn;
                Comm.Transaction = Trans;
                // A CommandTimeout of 0 lets each script run without a time limit.
                Comm.CommandTimeout = 0;

                bool pass = false;
                DirectoryInfo dir = new DirectoryInfo(strphysicalPath + "VendorPortal");
                Version folderVersion, oldVersion;
                // If strOldVersion does not parse, oldVersion stays null, and
                // Version.CompareTo(null) returns 1, so every folder is treated as newer.
                Version.TryParse(strOldVersion, out oldVersion);
                // Ordering uses Version, so 1.10 comes after 1.9. With stored version 1.2 and
                // folders 1.1, 1.2, 1.3 and 1.10, folders 1.3 and 1.10 run, and strVersion ends as
                // 1.10.
                foreach (var folder in dir.GetDirectories().Where(f => Version.TryParse(f.Name, out folderVersion)).OrderBy(f => Version.Parse(f.Name)))
                {
                    // Folders named as versions are visited in ascending version order and chosen
                    // when above the stored version.
                    if (Version.Parse(folder.Name).CompareTo(oldVersion) > 0)
                    {
                        strVersion = folder.Name;
                        var files = folder.GetFiles("*.REVENUDB").OrderBy(x => x.FullName);
                        for (cntVersion = 0; cntVersion < files.Count(); cntVersion++)
                        {
                            // cntVersion keeps the file position for the error log, which reports
                            // it as a 1-based script number.
                            sScript = File.ReadAllText(files.ElementAt(cntVersion).FullName);
                            if (sScript.Length > 0)
                            {
                                // Lines holding only "GO" are removed, and the rest runs as one
                                // batch.
                                sScript = Regex.Replace(sScript, @"^[ \t]*GO[ \t]*\r?$", "", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                                Comm.CommandTimeout = 0;
                                Comm.CommandText = sScript;
                                Comm.ExecuteNonQuery();
                                pass = true;
                            }
                        }
                    }
                }
                // The stored version is only updated when at least one non-empty script ran; with
                // nothing to run the transaction still commits and true is returned with the
                // stored version.
                if (pass)
                {
                    // The version is passed as a parameter, and the command stays in the same
                    // transaction.
                    Comm.CommandText = " update ADM_GlobalPreferences set Value=@Version where Name='VPVersion'";
                    Comm.Parameters.AddWithValue("@Version", strVersion);
                    Comm.ExecuteNonQuery();
                }
                Trans.Commit();
                return true;
            }
            catch (Exception ex)
            {
                try
                {
                    // A rollback failure is ignored so that the original error is still logged.
                    Trans.Rollback();
                }
                catch { }
                DORDARIA.COMMON.Logger.ErrorLog("DB VP Sccirpts", "ExecuteScripts_VP", "Error version:" + strVersion + " Scripno." + (cntVersion + 1).ToString(), ex);
            }
            finally
            {
                // The connection is closed on both the success path and the failure path.
                Conn.Close();
            }
            return false;
        }

        /// <summary>
        /// Same flow as ExecuteScripts_VP, reading the MRPIIScripts folder and storing the
        /// MRPIIVersion preference.
        /// </summary>
        public bool ExecuteScripts_MRP2(string CompanyIndex, string strOldVersion, out string strVersion)
        {
            string sScript;
            int cntVersion = 0;
            string connectionstring = "Data Source=" + ConfigurationManager.AppSettings["DBServer"] + ";Initial Catalog=DORDARIA2C" + CompanyIndex + ";Persist Security Info=True;User ID=" + ConfigurationManager.AppSettings["DBUserID"] + ";Password=";
            if (ConfigurationManager.AppSettings["DBPasswordEncrypted"] == "1")
            {
                connectionstring += DecryptString(ConfigurationManager.AppSettings["DBPassword"], "");
            }
            else
            {
                connectionstring += ConfigurationManager.AppSettings["DBPassword"];
            }
            strVersion = strOldVersion;
            string strphysicalPath = AppDomain.CurrentDomain.BaseDirectory;
            System.Data.SqlClient.SqlConnection Conn = new System.Data.SqlClient.SqlConnection(connectionstring);

            System.Data.SqlClient.SqlCommand Comm = new System.Data.SqlClient.SqlCommand();
            Conn.Open();
            System.Data.SqlClient.SqlTransaction Trans = Conn.BeginTransaction();
            try
            {
                Comm.Connection = Conn;
                Comm.Transaction = Trans;
                Comm.CommandTimeout = 0;

                bool pass = false;
                DirectoryInfo dir = new DirectoryInfo(strphysicalPath + "MRPIIScripts");
                Version folderVersion, oldVersion;
                Version.TryParse(strOldVersion, out oldVersion);
                foreach (var folder in dir.GetDirectories().Where(f => Version.TryParse(f.Name, out folderVersion)).OrderBy(f => Version.Parse(f.Name)))
                {
                    if (Version.Parse(folder.Name).CompareTo(oldVersion) > 0)
                    {
                        strVersion = folder.Name;
                        var files = folder.GetFiles("*.REVENUDB").OrderBy(x => x.FullName);
                        for (cntVersion = 0; cntVersion < files.Count(); cntVersion++)
                        {
                            sScript = File.ReadAllText(files.ElementAt(cntVersion).FullName);
                            if (sScript.Length > 0)
                            {
                                sScript = Regex.Replace(sScript, @"^[ \t]*GO[ \t]*\r?$", "", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                                Comm.CommandTimeout = 0;
                                Comm.CommandText = sScript;
                                Comm.ExecuteNonQuery();
                                pass = true;
                            }
                        }
                    }
                }
                if (pass)
                {
                    Comm.CommandText = " update ADM_GlobalPreferences set Value=@Version where Name='MRPIIVersion'";
                    Comm.Parameters.AddWithValue("@Version", strVersion);
                    Comm.ExecuteNonQuery();
                }
                Trans.Commit();
                return true;
            }
            catch (Exception ex)
            {
                try
                {
                    Trans.Rollback();
                }
                catch { }
                DORDARIA.COMMON.Logger.ErrorLog("DB MRP2 Sccirpts", "ExecuteScripts_MRP2", "Error version:" + strVersion + " Scripno." + (cntVersion + 1).ToString(), ex);
            }
            finally
            {
                Conn.Close();
            }
            return false;
        }

        /// <summary>
        /// Decrypts a base64 TripleDES value. The key is the MD5 hash of the passphrase wrapped in
        /// a fixed prefix and suffix, used with ECB mode and PKCS7 padding. When anything fails,
        /// such as text that is not base64, the error is logged and the input is returned
        /// unchanged.
        /// </summary>
        public string DecryptString(string Password, string PassphraseKey)
        {
            byte[] key;
            TripleDESCryptoServiceProvider tdes;
            System.Text.UTF8Encoding Encoding = new System.Text.UTF8Encoding();

            PassphraseKey += "<PASSPHRASE_SUFFIX>";
            PassphraseKey = "<PASSPHRASE_PREFIX>" + PassphraseKey;
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // MD5 gives 16 bytes, which is a valid TripleDES key length.
            key = md5.ComputeHash(Encoding.GetBytes(PassphraseKey));
            tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = key;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;


            try
            {
                byte[] data = Convert.FromBase64String(Password);
                ICryptoTransform transform = tdes.CreateDecryptor();
                return Encoding.GetString(transform.TransformFinalBlock(data, 0, data.Length));
            }
            catch (System.Exception ex)
            {
                Logger.ErrorLog("Decrypt failed", ex);
            }
            finally
            {
                // Both providers are cleared in finally, on success and on failure alike.
                tdes.Clear();
                md5.Clear();
            }
            return Password;
        }

        /// <summary>
        /// Same as GetVpVersion, for the FMVersion preference.
        /// </summary>
        public DataSet GetFMVersion(string DBIndex)
        {
            ArrayList alParameters = new ArrayList();
            alParameters.Add(@" Use DORDARIA2C" + Convert.ToInt32(DBIndex) + @"
                    declare @OldVersion nvarchar(20)
                    set @OldVersion=(select Value from adm_globalpreferences with(nolock) where Name='FMVersion')
                    if @OldVersion is null
                        set @OldVersion='0.0'
                    select @OldVersion VersionNo");
            alParameters.Add(SessionManager.UserID);
            alParameters.Add(SessionManager.LanguageID);
            DBHandler.DBHandler dbh = new DBHandler.DBHandler();
            DataSet dsClients = dbh.GetDataSet(Convert.ToInt32(DBIndex), alParameters);
            if (dsClients != null && dsClients.Tables.Count > 0 && dsClients.Tables[0].Columns.Contains("VersionNo") && dsClients.Tables[0].Rows.Count == 1)
            {
                return dsClients;
            }
            return null;
        }

        /// <summary>
        /// Same flow as ExecuteScripts_VP, reading the FMScripts folder and storing the FMVersion
        /// preference.
        /// </summary>
        public bool ExecuteScripts_FM(string CompanyIndex, string strOldVersion, out string strVersion)
        {
            string sScript;
            int cntVersion = 0;
            string connectionstring = "Data Source=" + ConfigurationManager.AppSettings["DBServer"] + ";Initial Catalog=DORDARIA2C" + CompanyIndex + ";Persist Security Info=True;User ID=" + ConfigurationManager.AppSettings["DBUserID"] + ";Password=";
            if (ConfigurationManager.AppSettings["DBPasswordEncrypted"] == "1")
            {
                connectionstring += DecryptString(ConfigurationManager.AppSettings["DBPassword"], "");
            }
            else
            {
                connectionstring += ConfigurationManager.AppSettings["DBPassword"];
            }
            strVersion = strOldVersion;
            string strphysicalPath = AppDomain.CurrentDomain.BaseDirectory;
            System.Data.SqlClient.SqlConnection Conn = new System.Data.SqlClient.SqlConnection(connectionstring);

            System.Data.SqlClient.SqlCommand Comm = new System.Data.SqlClient.SqlCommand();
            Conn.Open();
            System.Data.SqlClient.SqlTransaction Trans = Conn.BeginTransaction();
            try
            {
                Comm.Connection = Conn;
                Comm.Transaction = Trans;
                Comm.CommandTimeout = 0;

                bool pass = false;
                DirectoryInfo dir = new DirectoryInfo(strphysicalPath + "FMScripts");
                Version folderVersion, oldVersion;
                Version.TryParse(strOldVersion, out oldVersion);
                foreach (var folder in dir.GetDirectories().Where(f => Version.TryParse(f.Name, out folderVersion)).OrderBy(f => Version.Parse(f.Name)))
                {
                    if (Version.Parse(folder.Name).CompareTo(oldVersion) > 0)
                    {
                        strVersion = folder.Name;
                        var files = folder.GetFiles("*.REVENUDB").OrderBy(x => x.FullName);
                        for (cntVersion = 0; cntVersion < files.Count(); cntVersion++)
                        {
                            sScript = File.ReadAllText(files.ElementAt(cntVersion).FullName);
                            if (sScript.Length > 0)
                            {
                                sScript = Regex.Replace(sScript, @"^[ \t]*GO[ \t]*\r?$", "", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                                Comm.CommandTimeout = 0;
                                Comm.CommandText = sScript;
                                Comm.ExecuteNonQuery();
                                pass = true;
                            }
                        }
                    }
                }
                if (pass)
                {
                    Comm.CommandText = " update ADM_GlobalPreferences set Value=@Version where Name='FMVersion'";
                    Comm.Parameters.AddWithValue("@Version", strVersion);
                    Comm.ExecuteNonQuery();
                }
                Trans.Commit();
                return true;
            }
            catch (Exception ex)
            {
                try
                {
                    Trans.Rollback();
                }
                catch { }
                DORDARIA.COMMON.Logger.ErrorLog("DB FM Sccirpts", "ExecuteScripts_FM", "Error version:" + strVersion + " Scripno." + (cntVersion + 1).ToString(), ex);
            }
            finally
            {
                Conn.Close();
            }
            return false;
        }

        /// <summary>
        /// Same flow as btnEnableFM_Click, for the Bidding scripts and label.
        /// </summary>
        private void btnEnableBidding_Click(object sender, RoutedEventArgs e)
        {
            ComboBoxItems selItm = (ComboBoxItems)cmbCompanyAddOn.SelectedItem;
            if (selItm != null)
            {
                string version;
                if (ExecuteScripts_Bidding(selItm.Value, lblBiddingVersion.Text, out version))
                {
                    lblBiddingVersion.Text = version;
                    if (Convert.ToInt32(version.Replace(".", "")) > 0)
                        btnBiddingUpdate.Content = "Upgrade Bidding";
                    else
                        btnBiddingUpdate.Content = "Enable Bidding";
                    lblMessageAddOns.Text = "Saved Successfully";
                }
                else
                {
                    lblMessageAddOns.Text = "Error in saving";
                }
            }
            else
            {
                lblMessageAddOns.Text = "Select Copmany.";
            }
        }

        /// <summary>
        /// Same flow as ExecuteScripts_VP over the BiddingScripts folder, storing BiddingVersion;
        /// it also remembers the last folder visited in lstVersion.
        /// </summary>
        public bool ExecuteScripts_Bidding(string CompanyIndex, string strOldVersion, out string strVersion)
        {
            string sScript;
            int cntVersion = 0;
            string connectionstring = "Data Source=" + ConfigurationManager.AppSettings["DBServer"] + ";Initial Catalog=DORDARIA2C" + CompanyIndex + ";Persist Security Info=True;User ID=" + ConfigurationManager.AppSettings["DBUserID"] + ";Password=";
            if (ConfigurationManager.AppSettings["DBPasswordEncrypted"] == "1")
            {
                connectionstring += DecryptString(ConfigurationManager.AppSettings["DBPassword"], "");
            }
            else
            {
                connectionstring += ConfigurationManager.AppSettings["DBPassword"];
            }
            strVersion = strOldVersion;
            string strphysicalPath = AppDomain.CurrentDomain.BaseDirectory;
            System.Data.SqlClient.SqlConnection Conn = new System.Data.SqlClient.SqlConnection(connectionstring);

            System.Data.SqlClient.SqlCommand Comm = new System.Data.SqlClient.SqlCommand();
            Conn.Open();
            System.Data.SqlClient.SqlTransaction Trans = Conn.BeginTransaction();
            try
            {
                Comm.Connection = Conn;
                Comm.Transaction = Trans;
                Comm.CommandTimeout = 0;
                bool pass = false;
                // lstVersion stays 0.0 when no version folder exists.
                string lstVersion = "0.0";
                DirectoryInfo dir = new DirectoryInfo(strphysicalPath + "BiddingScripts");
                Version folderVersion, oldVersion;
                Version.TryParse(strOldVersion, out oldVersion);
                foreach (var folder in dir.GetDirectories().Where(f => Version.TryParse(f.Name, out folderVersion)).OrderBy(f => Version.Parse(f.Name)))
                {
                    lstVersion = folder.Name;
                    if (Version.Parse(folder.Name).CompareTo(oldVersion) > 0)
                    {
                        strVersion = folder.Name;
                        var files = folder.GetFiles("*.REVENUDB").OrderBy(x => x.FullName);
                        for (cntVersion = 0; cntVersion < files.Count(); cntVersion++)
                        {
                            sScript = File.ReadAllText(files.ElementAt(cntVersion).FullName);
                            if (sScript.Length > 0)
                            {
                                sScript = Regex.Replace(sScript, @"^[ \t]*GO[ \t]*\r?$", "", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                                Comm.CommandTimeout = 0;
                                Comm.CommandText = sScript;
                                Comm.ExecuteNonQuery();
                                pass = true;
                            }
                        }
                    }
                }
                // When the last folder visited has the same name as the stored version, that name
                // is returned, so the label keeps the current version when nothing newer exists.
                if (string.Compare(lstVersion, strOldVersion) == 0)
                {
                    strVersion = lstVersion;
                }
                if (pass)
                {
                    Comm.CommandText = " UPDATE ADM_GlobalPreferences set Value=@Version where Name='BiddingVersion'";
                    Comm.Parameters.AddWithValue("@Version", strVersion);
                    Comm.ExecuteNonQuery();
                }
                Trans.Commit();
                return true;
            }
            catch (Exception ex)
            {
                try
                {
                    Trans.Rollback();
                }
                catch { }
                DORDARIA.COMMON.Logger.ErrorLog("DB :: Bidding Scripts", "ExecuteScripts_Bidding", "Error version:" + strVersion + " Script No. " + (cntVersion + 1).ToString(), ex);
            }
            finally
            {
                Conn.Close();
            }
            return false;
        }

        /// <summary>
        /// Same as GetVpVersion, for the BiddingVersion preference.
        /// </summary>
        public DataSet GetBiddingVersion(string DBIndex)
        {
            ArrayList alParameters = new ArrayList();
            alParameters.Add(@" Use DORDARIA2C" + Convert.ToInt32(DBIndex) + @"
                    declare @OldVersion nvarchar(20)
                    set @OldVersion=(select Value from adm_globalpreferences with(nolock) where Name='BiddingVersion')
                    if @OldVersion is null
                        set @OldVersion='0.0'
                    select @OldVersion VersionNo");
            alParameters.Add(SessionManager.UserID);
            alParameters.Add(SessionManager.LanguageID);
            DBHandler.DBHandler dbh = new DBHandler.DBHandler();
            DataSet dsClients = dbh.GetDataSet(Convert.ToInt32(DBIndex), alParameters);
            if (dsClients != null && dsClients.Tables.Count > 0 && dsClients.Tables[0].Columns.Contains("VersionNo") && dsClients.Tables[0].Rows.Count == 1)
            {
                return dsClients;
            }
            return null;
        }

        /// <summary>
        /// Same flow as btnEnableFM_Click, for the Resource Management scripts and label.
        /// </summary>
        private void btnEnableResourcePlanning_Click(object sender, RoutedEventArgs e)
        {
            ComboBoxItems selItm = (ComboBoxItems)cmbCompanyAddOn.SelectedItem;
            if (selItm != null)
            {
                string version;
                if (ExecuteScripts_ResourceManagement(selItm.Value, lblResourcePlanningVersion.Text, out version))
                {
                    lblResourcePlanningVersion.Text = version;
                    if (Convert.ToInt32(version.Replace(".", "")) > 0)
                        btnResourcePlanningUpdate.Content = "Upgrade Resource Management";
                    else
                        btnResourcePlanningUpdate.Content = "Enable Resource Management";
                    lblMessageAddOns.Text = "Saved Successfully";
                }
                else
                {
                    lblMessageAddOns.Text = "Error in saving";
                }
            }
            else
            {
                lblMessageAddOns.Text = "Select Copmany.";
            }
        }

        /// <summary>
        /// Same flow as ExecuteScripts_Bidding over the ResourcePlanningScripts folder, storing the
        /// ResourceManagement preference.
        /// </summary>
        public bool ExecuteScripts_ResourceManagement(string CompanyIndex, string strOldVersion, out string strVersion)
        {
            string sScript;
            int cntVersion = 0;
            string connectionstring = "Data Source=" + ConfigurationManager.AppSettings["DBServer"] + ";Initial Catalog=DORDARIA2C" + CompanyIndex + ";Persist Security Info=True;User ID=" + ConfigurationManager.AppSettings["DBUserID"] + ";Password=";
            if (ConfigurationManager.AppSettings["DBPasswordEncrypted"] == "1")
            {
                connectionstring += DecryptString(ConfigurationManager.AppSettings["DBPassword"], "");
            }
            else
            {
                connectionstring += ConfigurationManager.AppSettings["DBPassword"];
            }
            strVersion = strOldVersion;
            string strphysicalPath = AppDomain.CurrentDomain.BaseDirectory;
            System.Data.SqlClient.SqlConnection Conn = new System.Data.SqlClient.SqlConnection(connectionstring);

            System.Data.SqlClient.SqlCommand Comm = new System.Data.SqlClient.SqlCommand();
            Conn.Open();
            System.Data.SqlClient.SqlTransaction Trans = Conn.BeginTransaction();
            try
            {
                Comm.Connection = Conn;
                Comm.Transaction = Trans;
                Comm.CommandTimeout = 0;
                bool pass = false;
                string lstVersion = "0.0";
                DirectoryInfo dir = new DirectoryInfo(strphysicalPath + "ResourcePlanningScripts");
                Version folderVersion, oldVersion;
                Version.TryParse(strOldVersion, out oldVersion);
                foreach (var folder in dir.GetDirectories().Where(f => Version.TryParse(f.Name, out folderVersion)).OrderBy(f => Version.Parse(f.Name)))
                {
                    lstVersion = folder.Name;
                    if (Version.Parse(folder.Name).CompareTo(oldVersion) > 0)
                    {
                        strVersion = folder.Name;
                        var files = folder.GetFiles("*.REVENUDB").OrderBy(x => x.FullName);
                        for (cntVersion = 0; cntVersion < files.Count(); cntVersion++)
                        {
                            sScript = File.ReadAllText(files.ElementAt(cntVersion).FullName);
                            if (sScript.Length > 0)
                            {
                                sScript = Regex.Replace(sScript, @"^[ \t]*GO[ \t]*\r?$", "", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                                Comm.CommandTimeout = 0;
                                Comm.CommandText = sScript;
                                Comm.ExecuteNonQuery();
                                pass = true;
                            }
                        }
                    }
                }
                if (string.Compare(lstVersion, strOldVersion) == 0)
                {
                    strVersion = lstVersion;
                }
                if (pass)
                {
                    Comm.CommandText = " UPDATE ADM_GlobalPreferences set Value=@Version where Name='ResourceManagement'";
                    Comm.Parameters.AddWithValue("@Version", strVersion);
                    Comm.ExecuteNonQuery();
                }
                Trans.Commit();
                return true;
            }
            catch (Exception ex)
            {
                try
                {
                    Trans.Rollback();
                }
                catch { }
                DORDARIA.COMMON.Logger.ErrorLog("DB :: Bidding Scripts", "ExecuteScripts_Bidding", "Error version:" + strVersion + " Script No. " + (cntVersion + 1).ToString(), ex);
            }
            finally
            {
                Conn.Close();
            }
            return false;
        }

        /// <summary>
        /// The empty first entry of the maintenance combo has an empty value and is refused here.
        /// </summary>
        private void btnDBMainCreateRebuildIndexJob_Click(object sender, RoutedEventArgs e)
        {
            if (cmbDBMainCompany.SelectedValue == null || cmbDBMainCompany.SelectedValue == null || cmbDBMainCompany.SelectedValue.ToString() == "")
            {
                txtDBMainMsg.Text = "Select Company.";
                return;
            }

            CreateRebuidIndexesJob();
        }

        /// <summary>
        /// Creates or replaces a weekly SQL Server Agent job that rebuilds or reorganizes
        /// fragmented indexes in the chosen company database. The T-SQL runs in msdb inside one
        /// transaction: an existing job of the same name is deleted first, then the job, step,
        /// weekly schedule and target server are added, and any non-zero return code rolls
        /// everything back.
        /// </summary>
        private void CreateRebuidIndexesJob()
        {
            // The company's DBIndex is converted to int and forms both the job-name suffix and the
            // database name, so creating the job again for the same company replaces the old one.
            ComboBoxItems cmpSelItm = (ComboBoxItems)cmbDBMainCompany.SelectedItem;
            // The CASE inside the script turns the weekday name into the weekly bitmask, and the
            // picker time becomes HHmm plus 00, so 04:00 starts at 040000. The step rebuilds
            // indexes fragmented above 30 percent and reorganizes those above 5 percent (45 gives
            // REBUILD, 12 gives REORGANIZE, 3 is left alone), then logs the counts to
            // COM_ActionHistory.
            string jobScript = @"
USE MSDB
BEGIN TRANSACTION

DECLARE @DBName NVARCHAR(100),@WeekDay NVARCHAR(50),@ActStartDate INT,@ActStartTime INT,@JName NVARCHAR(100),@FreqInt INT,@schID NVARCHAR(50)
SET @JName='RevJob_RebuildReorganizeIndexes_'+CONVERT(NVARCHAR,'" + Convert.ToInt32(cmpSelItm.Value) + @"')

IF EXISTS(Select name from msdb.dbo.sysjobs where name=@JName)
    EXEC msdb.dbo.sp_delete_job @job_name=@JName, @delete_unused_schedule=1

SELECT @schID=NEWID()
SET @DBName='DORDARIA2C" + Convert.ToInt32(cmpSelItm.Value) + @"'
SET @WeekDay='" + cmbDBMainDay.SelectedValue + @"'
SET @ActStartDate=" + DateTime.Now.Date.ToString("yyyyMMdd") + @"
SET @ActStartTime = " + dtpDBMainTime.Time.ToString("HHmm") + @"00


SELECT @FreqInt=CASE WHEN @WeekDay='Sunday' THEN 1 WHEN @WeekDay='Monday' THEN 2
WHEN @WeekDay='Tuesday' THEN 4 WHEN @WeekDay='Wednesday' THEN 8
WHEN @WeekDay='Thursday' THEN 16 WHEN @WeekDay='Friday' THEN 32 ELSE 64 END 


DECLARE @ReturnCode INT
SELECT @ReturnCode = 0
/****** Object:  JobCategory [[Uncategorized (Local)]]    Script Date: 26-09-2024 17:56:27 ******/
IF NOT EXISTS (SELECT name FROM msdb.dbo.syscategories WHERE name=N'[Uncategorized (Local)]' AND category_class=1)
BEGIN
EXEC @ReturnCode = msdb.dbo.sp_add_category @class=N'JOB', @type=N'LOCAL', @name=N'[Uncategorized (Local)]'
IF (@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback

END

DECLARE @jobId BINARY(16)
EXEC @ReturnCode =  msdb.dbo.sp_add_job @job_name=@JName, 
		@enabled=1, 
		@notify_level_eventlog=0, 
		@notify_level_email=0, 
		@notify_level_netsend=0, 
		@notify_level_page=0, 
		@delete_level=0, 
		@description=N'No description available.', 
		@category_name=N'[Uncategorized (Local)]', 
		@owner_login_name=N'sa', @job_id = @jobId OUTPUT
IF (@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback
/****** Object:  Step [Step1]    Script Date: 26-09-2024 17:56:27 ******/
EXEC @ReturnCode = msdb.dbo.sp_add_jobstep @job_id=@jobId, @step_name=N'Step1', 
		@step_id=1, 
		@cmdexec_success_code=0, 
		@on_success_action=1, 
		@on_success_step_id=0, 
		@on_fail_action=2, 
		@on_fail_step_id=0, 
		@retry_attempts=0, 
		@retry_interval=0, 
		@os_run_priority=0, @subsystem=N'TSQL', 
		@command=N'DECLARE @objectid INT,@TotIndexCnt INT,@ReBuildCnt INT,@ReOrganizeCnt INT
DECLARE @indexid INT
DECLARE @schemaname NVARCHAR(128)
DECLARE @tablename NVARCHAR(128)
DECLARE @indexname NVARCHAR(128)
DECLARE @avg_fragmentation_in_percent FLOAT
DECLARE @command NVARCHAR(4000)

SET @TotIndexCnt=0
SET @ReBuildCnt=0
SET @ReOrganizeCnt=0

SELECT @TotIndexCnt=COUNT(ips.index_id) FROM
    sys.dm_db_index_physical_stats (DB_ID(), NULL, NULL, NULL, ''LIMITED'') AS ips
    INNER JOIN sys.indexes AS idx ON ips.[object_id] = idx.[object_id] AND ips.index_id = idx.index_id
    INNER JOIN sys.tables AS tbl ON ips.[object_id] = tbl.[object_id]
    INNER JOIN sys.schemas AS sch ON tbl.[schema_id] = sch.[schema_id]
WHERE idx.name is not null
    and ips.avg_fragmentation_in_percent > 5

-- Cursor to iterate through the indexes
DECLARE curIndexes CURSOR FOR
SELECT
    ips.[object_id],
    ips.index_id,
    sch.name,
    tbl.name,
    idx.name,
    ips.avg_fragmentation_in_percent
FROM
    sys.dm_db_index_physical_stats (DB_ID(), NULL, NULL, NULL, ''LIMITED'') AS ips
    INNER JOIN sys.indexes AS idx ON ips.[object_id] = idx.[object_id] AND ips.index_id = idx.index_id
    INNER JOIN sys.tables AS tbl ON ips.[object_id] = tbl.[object_id]
    INNER JOIN sys.schemas AS sch ON tbl.[schema_id] = sch.[schema_id]
WHERE idx.name is not null
    and ips.avg_fragmentation_in_percent > 5 -- Threshold for fragmentation
ORDER BY
    ips.avg_fragmentation_in_percent DESC


OPEN curIndexes
FETCH NEXT FROM curIndexes INTO @objectid, @indexid, @schemaname, @tablename, @indexname, @avg_fragmentation_in_percent
WHILE @@FETCH_STATUS = 0
BEGIN
    IF @avg_fragmentation_in_percent > 30
    BEGIN
        SET @command = N'' SET QUOTED_IDENTIFIER ON;  ALTER INDEX '' + QUOTENAME(@indexname) + '' ON '' + QUOTENAME(@schemaname) + ''.'' + QUOTENAME(@tablename) + '' REBUILD''
        SET @RebuildCnt+=1
    END
    ELSE
    BEGIN
        SET @command = N''  SET QUOTED_IDENTIFIER ON; ALTER INDEX '' + QUOTENAME(@indexname) + '' ON '' + QUOTENAME(@schemaname) + ''.'' + QUOTENAME(@tablename) + '' REORGANIZE''
        SET @ReOrganizeCnt+=1
    END
    EXEC sp_executesql @command
    FETCH NEXT FROM curIndexes INTO @objectid, @indexid, @schemaname, @tablename, @indexname, @avg_fragmentation_in_percent
END
CLOSE curIndexes
DEALLOCATE curIndexes

DECLARE @sql nvarchar(max)
SET @sql=''
INSERT INTO COM_ActionHistory(Action,ActionLog,CreatedBy,CreatedDate)
SELECT ''''RevJob_RebuildReorganizeIndexes'''',''''Job Executed on - ''+ CONVERT(NVARCHAR,GETDATE()) + '' :: Total Indexes - ''+CONVERT(NVARCHAR,@TotIndexCnt)+'', Rebuild Indexes - ''+CONVERT(NVARCHAR,@ReBuildCnt)+'', Reorganized Indexes - ''+CONVERT(NVARCHAR,@ReOrganizeCnt)+'''''',''''ADMIN'''',''+CONVERT(NVARCHAR,CONVERT(DECIMAL(18,10),GETDATE()))+''
''
EXEC sp_executesql @sql

', 
		@database_name=@DBName, 
		@flags=0
IF (@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback
EXEC @ReturnCode = msdb.dbo.sp_update_job @job_id = @jobId, @start_step_id = 1
IF (@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback
EXEC @ReturnCode = msdb.dbo.sp_add_jobschedule @job_id=@jobId, @name=N'Schedule1', 
		@enabled=1, 
		@freq_type=8, 
		@freq_interval=@FreqInt, 
		@freq_subday_type=1, 
		@freq_subday_interval=0, 
		@freq_relative_interval=0, 
		@freq_recurrence_factor=1, 
		@active_start_date=@ActStartDate, 
		@active_end_date=99991231, 
		@active_start_time=@ActStartTime, 
		@active_end_time=235959, 
		@schedule_uid=@schID
IF (@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback
EXEC @ReturnCode = msdb.dbo.sp_add_jobserver @job_id = @jobId, @server_name = N'(local)'
IF (@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback
COMMIT TRANSACTION
GOTO EndSave
QuitWithRollback:
    IF (@@TRANCOUNT > 0) ROLLBACK TRANSACTION
EndSave:

";
            // msg stays empty on success. It takes the ErrorMessage of the first row when the
            // handler's first table has that column, or the exception text if the call throws.
            string msg = "";
            try
            {
                ArrayList alPrms = new ArrayList();
                alPrms.Add(jobScript);
                alPrms.Add(SessionManager.UserID);
                alPrms.Add(SessionManager.LanguageID);
                // GetDataSet is called with the company's index, but the script switches to msdb
                // itself.
                DataSet ds = new DBHandler.DBHandler().GetDataSet(Convert.ToInt32(cmpSelItm.Value), alPrms);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Columns.Contains("ErrorMessage"))
                {
                    msg = ds.Tables[0].Rows[0]["ErrorMessage"].ToString();
                }
            }
            catch (Exception exp)
            {
                msg = "EXCEPTION while creating SQL Job :: " + exp.Message;
            }
            if (msg.Length > 0)
            {
                txtDBMainMsg.Text = msg;
            }
            else txtDBMainMsg.Text = "Job created successfully.";
        }

        /// <summary>
        /// Same company check as the rebuild-index button.
        /// </summary>
        private void btnDBMainCreateKillSleepConnJob_Click(object sender, RoutedEventArgs e)
        {
            if (cmbDBMainCompany.SelectedValue == null || cmbDBMainCompany.SelectedValue == null || cmbDBMainCompany.SelectedValue.ToString() == "")
            {
                txtDBMainMsg.Text = "Select Company.";
                return;
            }

            CreateKillingSleepingConnectionsJob();
        }

        /// <summary>
        /// Creates or replaces a job that runs every 40 minutes each day from midnight (daily type
        /// 4, minute unit 4, interval 40). It kills sessions in the company database that have
        /// slept for more than 30 minutes, skipping session ids up to 50 and its own, then logs the
        /// count.
        /// </summary>
        private void CreateKillingSleepingConnectionsJob()
        {
            ComboBoxItems cmpSelItm = (ComboBoxItems)cmbDBMainCompany.SelectedItem;
            string jobScript = @"
USE MSDB
BEGIN TRANSACTION

DECLARE @DBName NVARCHAR(100),@ActStartDate INT,@JName NVARCHAR(100),@schID NVARCHAR(50)
SET @JName='RevJob_KillSleepingConnections_'+CONVERT(NVARCHAR,'" + Convert.ToInt32(cmpSelItm.Value) + @"')

IF EXISTS(Select name from msdb.dbo.sysjobs where name=@JName)
    EXEC msdb.dbo.sp_delete_job @job_name=@JName, @delete_unused_schedule=1

SELECT @schID=NEWID()
SET @DBName='DORDARIA2C" + Convert.ToInt32(cmpSelItm.Value) + @"'
SET @ActStartDate=" + DateTime.Now.Date.ToString("yyyyMMdd") + @"

DECLARE @ReturnCode INT
SELECT @ReturnCode = 0
/****** Object:  JobCategory [[Uncategorized (Local)]]    Script Date: 08-11-2024 12:45:01 ******/
IF NOT EXISTS (SELECT name FROM msdb.dbo.syscategories WHERE name=N'[Uncategorized (Local)]' AND category_class=1)
BEGIN
EXEC @ReturnCode = msdb.dbo.sp_add_category @class=N'JOB', @type=N'LOCAL', @name=N'[Uncategorized (Local)]'
IF (@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback

END

DECLARE @jobId BINARY(16)
EXEC @ReturnCode =  msdb.dbo.sp_add_job @job_name=@JName, 
		@enabled=1, 
		@notify_level_eventlog=0, 
		@notify_level_email=0, 
		@notify_level_netsend=0, 
		@notify_level_page=0, 
		@delete_level=0, 
		@description=N'No description available.', 
		@category_name=N'[Uncategorized (Local)]', 
		@owner_login_name=N'sa', @job_id = @jobId OUTPUT
IF (@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback
/****** Object:  Step [Step1]    Script Date: 08-11-2024 12:45:01 ******/
EXEC @ReturnCode = msdb.dbo.sp_add_jobstep @job_id=@jobId, @step_name=N'Step1', 
		@step_id=1, 
		@cmdexec_success_code=0, 
		@on_success_action=1, 
		@on_success_step_id=0, 
		@on_fail_action=2, 
		@on_fail_step_id=0, 
		@retry_attempts=0, 
		@retry_interval=0, 
		@os_run_priority=0, @subsystem=N'TSQL', 
		@command=N'

DECLARE @user_spid NVARCHAR(10),@Mins INT,@TotKilled INT
SET @Mins=30
SET @TotKilled=0
DECLARE CurSPID CURSOR FAST_FORWARD
FOR
SELECT SPID
FROM master.dbo.sysprocesses (NOLOCK)
WHERE spid>50 -- avoid system threads
AND dbid=DB_ID()
AND status=''sleeping'' -- only sleeping threads
AND DATEDIFF(mi,last_batch,GETDATE())>@Mins -- thread sleeping for 30 Minutes
AND spid<>@@spid -- ignore current spid
OPEN CurSPID
FETCH NEXT FROM CurSPID INTO @user_spid
WHILE (@@FETCH_STATUS=0)
BEGIN
	EXEC(''KILL ''+@user_spid)
	SET @TotKilled+=1
	FETCH NEXT FROM CurSPID INTO @user_spid
END
CLOSE CurSPID
DEALLOCATE CurSPID

DECLARE @sql nvarchar(max)
SET @sql=''
INSERT INTO COM_ActionHistory(Action,ActionLog,CreatedBy,CreatedDate)
SELECT ''''RevJob_KillSleepingConnections'''',''''Job Executed on - ''+ CONVERT(NVARCHAR,GETDATE()) + '' :: Total Killed Connections - ''+CONVERT(NVARCHAR,@TotKilled)+'''''',''''ADMIN'''',''+CONVERT(NVARCHAR,CONVERT(DECIMAL(18,10),GETDATE()))+''
''
EXEC sp_executesql @sql
', 
		@database_name=@DBName, 
		@flags=0
IF (@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback
EXEC @ReturnCode = msdb.dbo.sp_update_job @job_id = @jobId, @start_step_id = 1
IF (@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback
EXEC @ReturnCode = msdb.dbo.sp_add_jobschedule @job_id=@jobId, @name=N'Schedule1', 
		@enabled=1, 
		@freq_type=4, 
		@freq_interval=1, 
		@freq_subday_type=4, 
		@freq_subday_interval=40,  ---- Runs every 40 minutes
		@freq_relative_interval=0, 
		@freq_recurrence_factor=0, 
		@active_start_date=@ActStartDate,  
		@active_end_date=99991231, 
		@active_start_time=0, 
		@active_end_time=235959, 
		@schedule_uid=@schID
IF (@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback
EXEC @ReturnCode = msdb.dbo.sp_add_jobserver @job_id = @jobId, @server_name = N'(local)'
IF (@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback
COMMIT TRANSACTION
GOTO EndSave
QuitWithRollback:
    IF (@@TRANCOUNT > 0) ROLLBACK TRANSACTION
EndSave:
";
            // Same result handling as CreateRebuidIndexesJob.
            string msg = "";
            try
            {
                ArrayList alPrms = new ArrayList();
                alPrms.Add(jobScript);
                alPrms.Add(SessionManager.UserID);
                alPrms.Add(SessionManager.LanguageID);
                DataSet ds = new DBHandler.DBHandler().GetDataSet(Convert.ToInt32(cmpSelItm.Value), alPrms);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Columns.Contains("ErrorMessage"))
                {
                    msg = ds.Tables[0].Rows[0]["ErrorMessage"].ToString();
                }
            }
            catch (Exception exp)
            {
                msg = "EXCEPTION while creating SQL Job :: " + exp.Message;
            }

            if (msg.Length > 0)
            {
                txtDBMainMsg.Text = msg;
            }
            else txtDBMainMsg.Text = "Job created successfully.";
        }

        /// <summary>
        /// Same as GetVpVersion, for the ResourceManagement preference.
        /// </summary>
        public DataSet GetResourceManagementVersion(string DBIndex)
        {
            ArrayList alParameters = new ArrayList();
            alParameters.Add(@" Use DORDARIA2C" + Convert.ToInt32(DBIndex) + @"
                    declare @OldVersion nvarchar(20)
                    set @OldVersion=(select Value from adm_globalpreferences with(nolock) where Name='ResourceManagement')
                    if @OldVersion is null
                        set @OldVersion='0.0'
                    select @OldVersion VersionNo");
            alParameters.Add(SessionManager.UserID);
            alParameters.Add(SessionManager.LanguageID);
            DBHandler.DBHandler dbh = new DBHandler.DBHandler();
            DataSet dsClients = dbh.GetDataSet(Convert.ToInt32(DBIndex), alParameters);
            if (dsClients != null && dsClients.Tables.Count > 0 && dsClients.Tables[0].Columns.Contains("VersionNo") && dsClients.Tables[0].Rows.Count == 1)
            {
                return dsClients;
            }
            return null;
        }

        /// <summary>
        /// Same company check as the other job buttons.
        /// </summary>
        private void btnDBMainCreateUpdateStatsJob_Click(object sender, RoutedEventArgs e)
        {
            if (cmbDBMainCompany.SelectedValue == null || cmbDBMainCompany.SelectedValue == null || cmbDBMainCompany.SelectedValue.ToString() == "")
            {
                txtDBMainMsg.Text = "Select Company.";
                return;
            }

            CreateUpdateStatsJob();
        }

        /// <summary>
        /// Creates or replaces a weekly job that runs sp_updatestats on the chosen company database
        /// on the day and time from the statistics pickers, logging each run to COM_ActionHistory;
        /// the default 06:00 starts at 060000.
        /// </summary>
        private void CreateUpdateStatsJob()
        {
            ComboBoxItems cmpSelItm = (ComboBoxItems)cmbDBMainCompany.SelectedItem;
            string jobScript = @"
USE MSDB
BEGIN TRANSACTION

DECLARE @DBName NVARCHAR(100),@WeekDay NVARCHAR(50),@ActStartDate INT,@ActStartTime INT,@JName NVARCHAR(100),@FreqInt INT,@schID NVARCHAR(50)
SET @JName='RevJob_UpdateStats_'+CONVERT(NVARCHAR,'" + Convert.ToInt32(cmpSelItm.Value) + @"')

IF EXISTS(Select name from msdb.dbo.sysjobs where name=@JName)
    EXEC msdb.dbo.sp_delete_job @job_name=@JName, @delete_unused_schedule=1

SELECT @schID=NEWID()
SET @DBName='DORDARIA2C" + Convert.ToInt32(cmpSelItm.Value) + @"'
SET @WeekDay='" + cmbDBMainDayStat.SelectedValue + @"'
SET @ActStartDate=" + DateTime.Now.Date.ToString("yyyyMMdd") + @"
SET @ActStartTime = " + dtpDBMainTimeStat.Time.ToString("HHmm") + @"00


SELECT @FreqInt=CASE WHEN @WeekDay='Sunday' THEN 1 WHEN @WeekDay='Monday' THEN 2
WHEN @WeekDay='Tuesday' THEN 4 WHEN @WeekDay='Wednesday' THEN 8
WHEN @WeekDay='Thursday' THEN 16 WHEN @WeekDay='Friday' THEN 32 ELSE 64 END 


DECLARE @ReturnCode INT
SELECT @ReturnCode = 0
/****** Object:  JobCategory [[Uncategorized (Local)]]    Script Date: 26-09-2024 17:56:27 ******/
IF NOT EXISTS (SELECT name FROM msdb.dbo.syscategories WHERE name=N'[Uncategorized (Local)]' AND category_class=1)
BEGIN
EXEC @ReturnCode = msdb.dbo.sp_add_category @class=N'JOB', @type=N'LOCAL', @name=N'[Uncategorized (Local)]'
IF (@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback

END

DECLARE @jobId BINARY(16)
EXEC @ReturnCode =  msdb.dbo.sp_add_job @job_name=@JName, 
		@enabled=1, 
		@notify_level_eventlog=0, 
		@notify_level_email=0, 
		@notify_level_netsend=0, 
		@notify_level_page=0, 
		@delete_level=0, 
		@description=N'No description available.', 
		@category_name=N'[Uncategorized (Local)]', 
		@owner_login_name=N'sa', @job_id = @jobId OUTPUT
IF (@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback
/****** Object:  Step [Step1]    Script Date: 26-09-2024 17:56:27 ******/
EXEC @ReturnCode = msdb.dbo.sp_add_jobstep @job_id=@jobId, @step_name=N'Step1', 
		@step_id=1, 
		@cmdexec_success_code=0, 
		@on_success_action=1, 
		@on_success_step_id=0, 
		@on_fail_action=2, 
		@on_fail_step_id=0, 
		@retry_attempts=0, 
		@retry_interval=0, 
		@os_run_priority=0, @subsystem=N'TSQL', 
		@command=N'EXEC sp_updatestats

DECLARE @sql nvarchar(max)
SET @sql=''
INSERT INTO COM_ActionHistory(Action,ActionLog,CreatedBy,CreatedDate)
SELECT ''''RevJob_UpdateStats'''',''''Job Executed on - ''+ CONVERT(NVARCHAR,GETDATE()) + '''''',''''ADMIN'''',''+CONVERT(NVARCHAR,CONVERT(DECIMAL(18,10),GETDATE()))

EXEC sp_executesql @sql', 
		@database_name=@DBName, 
		@flags=0
IF (@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback
EXEC @ReturnCode = msdb.dbo.sp_update_job @job_id = @jobId, @start_step_id = 1
IF (@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback
EXEC @ReturnCode = msdb.dbo.sp_add_jobschedule @job_id=@jobId, @name=N'Schedule1', 
		@enabled=1, 
		@freq_type=8, 
		@freq_interval=@FreqInt, 
		@freq_subday_type=1, 
		@freq_subday_interval=0, 
		@freq_relative_interval=0, 
		@freq_recurrence_factor=1, 
		@active_start_date=@ActStartDate, 
		@active_end_date=99991231, 
		@active_start_time=@ActStartTime, 
		@active_end_time=235959, 
		@schedule_uid=@schID
IF (@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback
EXEC @ReturnCode = msdb.dbo.sp_add_jobserver @job_id = @jobId, @server_name = N'(local)'
IF (@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback
COMMIT TRANSACTION
GOTO EndSave
QuitWithRollback:
    IF (@@TRANCOUNT > 0) ROLLBACK TRANSACTION
EndSave:

";
            // Same result handling as CreateRebuidIndexesJob.
            string msg = "";
            try
            {
                ArrayList alPrms = new ArrayList();
                alPrms.Add(jobScript);
                alPrms.Add(SessionManager.UserID);
                alPrms.Add(SessionManager.LanguageID);
                DataSet ds = new DBHandler.DBHandler().GetDataSet(Convert.ToInt32(cmpSelItm.Value), alPrms);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Columns.Contains("ErrorMessage"))
                {
                    msg = ds.Tables[0].Rows[0]["ErrorMessage"].ToString();
                }
            }
            catch (Exception exp)
            {
                msg = "EXCEPTION while creating SQL Job :: " + exp.Message;
            }

            if (msg.Length > 0)
            {
                txtDBMainMsg.Text = msg;
            }
            else txtDBMainMsg.Text = "Job created successfully.";
        }
    }
}
