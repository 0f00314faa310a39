/*
 * Backs a license administration tab. It shows the license count, expiry date, in-use and
 * available counts, and a table of active login sessions, and it turns string command parameters
 * from ButtonClick into actions. RefreshData is the central step: it reads license info from
 * COMMON.ForwardProgress, loads sessions through DBHandler, adds display columns and derives InUse
 * and AvailableCount. Upload, Kill, Unblock, Refresh and a company change all end in RefreshData.
 * Kill and Unblock rely on the Select and Status columns that RefreshData leaves in
 * ActiveSessions.
 */
using System;
using System.Linq;
using Microsoft.Practices.Prism.Commands;
using System.Data;
using DORDARIA.MODEL;

namespace DORDARIA.DB
{
    public class LicenseTab : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Receives the command parameter string. OnButtonClick matches it against fixed literals,
        /// and any other value does nothing beyond the first log line.
        /// </summary>
        public DelegateCommand<string> ButtonClick { get; set; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The event is copied to a local before the null check, so a handler removed on another
        /// thread between the check and the call cannot leave a null delegate to invoke.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                System.ComponentModel.PropertyChangedEventArgs e = new System.ComponentModel.PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        private string _DisplayMessage;
        public string DisplayMessage
        {
            get { return _DisplayMessage; }
            set
            {
                // Equal values return early, so bindings are notified only on a real change.
                if (value == _DisplayMessage)
                    return;
                _DisplayMessage = value;
                // MessageVisibility follows the text: any non-empty message shows it, and null or
                // empty hides it. Its change notification fires before the one for DisplayMessage.
                MessageVisibility = !string.IsNullOrEmpty(_DisplayMessage);
                OnPropertyChanged("DisplayMessage");
            }
        }

        private bool _MessageVisibility;
        public bool MessageVisibility
        {
            get { return _MessageVisibility; }
            set
            {
                if (value == _MessageVisibility)
                    return;
                _MessageVisibility = value;
                OnPropertyChanged("MessageVisibility");
            }
        }

        public void OnMessageCallBack()
        {
        }
        public string res;
        private DataTable _ActiveSessions;
        /// <summary>
        /// Holds the session table built by RefreshData, including the added Sno, Select,
        /// LoginTimeText and LastAccessTimeText columns. The equality check compares references, so
        /// assigning a different table object always notifies.
        /// </summary>
        public DataTable ActiveSessions
        {
            get { return _ActiveSessions; }
            set
            {
                if (value == _ActiveSessions)
                    return;
                _ActiveSessions = value;
                OnPropertyChanged("ActiveSessions");
            }
        }

        /// <summary>
        /// The counts are kept as display strings. AvailableCount is computed from the integer
        /// license count in RefreshData, not parsed back from this property.
        /// </summary>
        private string _LicenseCount;
        public string LicenseCount
        {
            get { return _LicenseCount; }
            set
            {
                if (value == _LicenseCount)
                    return;
                _LicenseCount = value;
                OnPropertyChanged("LicenseCount");
            }
        }
        private string _InUse;
        public string InUse
        {
            get { return _InUse; }
            set
            {
                if (value == _InUse)
                    return;
                _InUse = value;
                OnPropertyChanged("InUse");
            }
        }
        private string _AvailableCount;
        public string AvailableCount
        {
            get { return _AvailableCount; }
            set
            {
                if (value == _AvailableCount)
                    return;
                _AvailableCount = value;
                OnPropertyChanged("AvailableCount");
            }
        }
        private string _Expiry;
        public string Expiry
        {
            get { return _Expiry; }
            set
            {
                if (value == _Expiry)
                    return;
                _Expiry = value;
                OnPropertyChanged("Expiry");
            }
        }

        /// <summary>
        /// Column widths as strings, set only by RefreshData. The site column collapses to "0" when
        /// the site map is off.
        /// </summary>
        private string _SiteWidth;
        public string SiteWidth
        {
            get { return _SiteWidth; }
            set
            {
                if (value == _SiteWidth)
                    return;
                _SiteWidth = value;
                OnPropertyChanged("SiteWidth");
            }
        }

        private string _UserWidth;
        public string UserWidth
        {
            get { return _UserWidth; }
            set
            {
                if (value == _UserWidth)
                    return;
                _UserWidth = value;
                OnPropertyChanged("UserWidth");
            }
        }

        /// <summary>
        /// RefreshData fills this backing field directly through an out argument, which bypasses
        /// this setter.
        /// </summary>
        private bool _ShowSiteMap;
        public bool ShowSiteMap
        {
            get { return _ShowSiteMap; }
            set
            {
                if (value == _ShowSiteMap)
                    return;
                _ShowSiteMap = value;
                OnPropertyChanged("ShowSiteMap");
            }
        }
        public DORDARIA.COMMON.DordariaComboBoxData CompanyList { get; set; }
        /// <summary>
        /// Creates the command and an empty company list but loads no data. RefreshData or
        /// OnCompanyChange must run before Kill or Unblock can find any sessions.
        /// </summary>
        public LicenseTab()
        {
            CompanyList = new COMMON.DordariaComboBoxData();
            ButtonClick = new DelegateCommand<string>(OnButtonClick);
        }
        /// <summary>
        /// Every branch runs inside one try. Any exception is logged and swallowed without setting
        /// a message, including the one raised when ActiveSessions is still null before the first
        /// refresh.
        /// </summary>
        public void OnButtonClick(string sender)
        {
            try
            {
                // This line is logged for every command, not only for license uploads.
                COMMON.Logger.InfoLog("UploadLicense 1");
                if (sender == "UPDATE_LICENSE")
                {
                    COMMON.Logger.InfoLog("UploadLicense 2");
                    string msg;
                    // Data refreshes only when the upload succeeds, but msg is shown whichever way
                    // the upload went.
                    if (COMMON.ForwardProgress.UploadLicense(out msg))
                    {
                        RefreshData(); 
                    }
                    DisplayMessage = msg;
                    return;
                }
                else if (sender == "MapSiteToUser")
                {
                    SiteUserMapViewModel vm = new SiteUserMapViewModel();
                    SiteUserMap view = new SiteUserMap { DataContext = vm };
                    // ShowDialog is modal, so this handler waits until the dialog closes. Nothing
                    // is refreshed afterwards.
                    view.ShowDialog();

                }
                else if (sender == "Machines")
                {
                    MachineLicenseViewModel vm = new MachineLicenseViewModel();
                    MachineLicense view = new MachineLicense { DataContext = vm };
                    view.ShowDialog();
                }
                else if (sender == "Refresh")
                {
                    RefreshData();
                }
                else if (sender == "Kill")
                {
                    // Select is the bool column added in RefreshData. The filter keeps ticked rows
                    // that are not blocked, so ticked blocked rows are ignored here and left to
                    // Unblock.
                    DataRow[] Rows = ActiveSessions.Select("Select=1 and Status<>'Blocked'");
                    if (Rows.Length == 0)
                    {
                        DisplayMessage = "Select session to kill";
                        return;
                    }
                    foreach (DataRow Row in Rows)
                    {
                        // Each session is ended by its GUID value, one call per row. A single
                        // refresh follows once all rows are done.
                        COMMON.ForwardProgress.KillLoginSession(Row["GUID"].ToString());
                    }
                    RefreshData();
                }
                else if (sender == "Unblock")
                {
                    // The reverse of the Kill filter: only ticked rows whose Status is exactly
                    // 'Blocked' are taken.
                    DataRow[] Rows = ActiveSessions.Select("Select=1 and Status='Blocked'");
                    if (Rows.Length == 0)
                    {
                        DisplayMessage = "Select blocked users to unblock";
                        return;
                    }
                    Administration Admin = new Administration();
                    long retValue;
                    foreach (DataRow Row in Rows)
                    {
                        // One call per selected row, keyed by the row's UserName value.
                        Admin.UserLoginCheck(0, Row["UserName"].ToString(), 2, out retValue);
                    }
                    RefreshData();
                }
            }
            catch (Exception Ex)
            {
                DORDARIA.COMMON.Logger.ErrorLog("LicenseTab: ", Ex);
                return;
            }
        }
        /// <summary>
        /// Rebuilds all displayed license state. It runs after every action that can change
        /// sessions and after a company change.
        /// </summary>
        public void RefreshData()
        {
            int LicCount;
            DateTime? ExpiryDate;

            // The ShowSiteMap field is filled directly, so its setter's notification does not run.
            // The explicit OnPropertyChanged below stands in for it.
            COMMON.ForwardProgress.GetLinceInfo(out LicCount, out ExpiryDate, out _ShowSiteMap);
            LicenseCount = LicCount.ToString();
            // When no expiry date is returned, Expiry keeps whatever value it had before.
            if (ExpiryDate.HasValue)
                Expiry = ExpiryDate.Value.ToString("dd MMM yyyy");

            OnPropertyChanged("ShowSiteMap");

            // UserWidth is "90" in both branches; only SiteWidth depends on the flag.
            if (ShowSiteMap)
            {
                SiteWidth = "110";
                UserWidth = "90";
            }
            else
            {
                SiteWidth = "0";
                UserWidth = "90";
            }
            long retValue;
            DBHandler.DBHandler DBH = new DORDARIA.DBHandler.DBHandler();
            // The site-map flag is sent as "1" or "0" and the refresh time as text, alongside the
            // current company index.
            DataSet ds = DBH.GetAccessRights(5, DORDARIA.COMMON.ForwardProgress.LCDBIndex, ShowSiteMap ? "1" : "0",
                DORDARIA.COMMON.ForwardProgress.SessionRefreshTime.ToString(), out retValue);
            // These columns are what the grid and the Kill and Unblock filters rely on.
            ds.Tables[0].Columns.Add("Sno", typeof(int));
            ds.Tables[0].Columns.Add("Select", typeof(bool));
            ds.Tables[0].Columns.Add("LoginTimeText");
            ds.Tables[0].Columns.Add("LastAccessTimeText");
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                // Sno is 1-based, so the first row gets 1. Select is reset to false on every
                // refresh, which clears any ticks.
                ds.Tables[0].Rows[i]["Sno"] = i + 1;
                ds.Tables[0].Rows[i]["Select"] = false;
                ds.Tables[0].Rows[i]["LoginTimeText"] = Convert.ToDateTime(ds.Tables[0].Rows[i]["LoginTime"]).ToString("dd MMM yyyy hh:mm:ss");
                ds.Tables[0].Rows[i]["LastAccessTimeText"] = Convert.ToDateTime(ds.Tables[0].Rows[i]["LastAccessTime"]).ToString("dd MMM yyyy hh:mm:ss");
            }
            
            ActiveSessions = ds.Tables[0];
            // Only rows with Status 'Active' are counted. For example, 10 licenses and 3 Active
            // rows give InUse "3" and AvailableCount "7".
            InUse = ds.Tables[0].Select("Status='Active'").Length.ToString();
            AvailableCount = (LicCount - Convert.ToInt32(InUse)).ToString();
        }

        public void OnCompanyChange()
        {
            // The selected company becomes the shared LCDBIndex that RefreshData and the dialog
            // view models pass to the database. It must be set before the refresh runs.
            DORDARIA.COMMON.ForwardProgress.LCDBIndex = Convert.ToInt32(CompanyList.SelectedValue);
            RefreshData();
        }
    }
}
