/*
 * Edits a list of machine codes or IP addresses stored through DBHandler.MachineLicense, and
 * checks the current machine against that list. Every database step uses a numeric first argument
 * to choose the action. The constructor loads the level flag and the list, Add and Delete change
 * the list, the IsMachineLevel setter saves the flag, and the static CheckClientMachine tests this
 * machine. The list is a DataTable whose Select column the view ticks to mark rows for deletion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Prism.Commands;
using DORDARIA.MODEL;
using System.Data;
using System.Net;
using System.Windows;

namespace DORDARIA.DB
{
    public class MachineLicenseViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        public DelegateCommand<string> ButtonClick { get; set; }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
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
                // Equal values return early, and any non-empty text also sets MessageVisibility to
                // true.
                if (value == _DisplayMessage)
                    return;
                _DisplayMessage = value;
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

        private DataTable _MachinesList;
        public DataTable MachinesList
        {
            get { return _MachinesList; }
            set
            {
                if (value == _MachinesList)
                    return;
                _MachinesList = value;
                OnPropertyChanged("MachinesList");
            }
        }

        private string _Code = string.Empty;
        public string Code
        {
            get { return _Code; }
            set
            {
                if (value == _Code)
                    return;
                _Code = value;
                OnPropertyChanged("Code");
            }
        }
        /// <summary>
        /// The setter saves the new flag to the database (action 4, with an empty code) before
        /// storing it. The constructor sets the field directly, so loading does not write the flag
        /// back.
        /// </summary>
        private bool _IsMachineLevel;
        public bool IsMachineLevel
        {
            get { return _IsMachineLevel; }
            set
            {
                if (value == _IsMachineLevel)
                    return;
                long ErrorCode;
                new DORDARIA.DBHandler.DBHandler().MachineLicense(4,value,"",COMMON.SessionManager.UserName,out ErrorCode);
                _IsMachineLevel = value;
                OnPropertyChanged("IsMachineLevel");
            }
        }

        /// <summary>
        /// Loads while IsMachineLevel is still false and Code is empty. The first cell of table 0
        /// decides the flag: "1" gives true, and any other value or no rows gives false. Table 1
        /// becomes the list.
        /// </summary>
        public MachineLicenseViewModel()
        {
            ButtonClick = new DelegateCommand<string>(OnButtonClick);
            long retValue;
            DataSet ds = new DORDARIA.DBHandler.DBHandler().MachineLicense(1, IsMachineLevel, Code, COMMON.SessionManager.UserName, out retValue);
            if (ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Rows[0][0].ToString() == "1")
                _IsMachineLevel = true;
            else
                _IsMachineLevel = false;
            MachinesList = ds.Tables[1];
        }

        /// <summary>
        /// Only "Add" and "Delete" are handled; any other parameter does nothing.
        /// </summary>
        public void OnButtonClick(string sender)
        {
            if (sender == "Add")
            {
                if (string.IsNullOrEmpty(Code))
                {
                    DisplayMessage = "Enter IP / Machine Code";
                    return;
                }
                long retValue;
                // The code is trimmed before it is sent.
                DataSet ds = new DORDARIA.DBHandler.DBHandler().MachineLicense(2, IsMachineLevel, Code.Trim(), COMMON.SessionManager.UserName, out retValue);
                // A positive retValue means success, and table 0 of the result then replaces the
                // whole list. Otherwise the ErrorMessage of table 0's first row is shown if that
                // column exists, else a generic message.
                if (retValue > 0)
                {
                    DisplayMessage = "Saved Successfully";
                    MachinesList = ds.Tables[0];
                }
                else
                {
                    if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Columns.Contains("ErrorMessage"))
                    {
                        DisplayMessage = ds.Tables[0].Rows[0]["ErrorMessage"].ToString();
                    }
                    else
                        DisplayMessage = "Error In Save";
                }
                
            }
            else if (sender == "Delete")
            {
                // Only rows ticked in the bool Select column are deleted.
                DataRow[] Rows = MachinesList.Select("Select=1");
                if (Rows.Length == 0)
                {
                    DisplayMessage = "Select code";
                    return;
                }
                foreach (DataRow Row in Rows)
                {
                    long retValue;
                    // Each code is deleted in the database and then removed from the local table,
                    // so the list updates without a reload. Select returned a separate array, so
                    // removing rows while looping over it is allowed.
                    new DORDARIA.DBHandler.DBHandler().MachineLicense(3, IsMachineLevel, Row["Code"].ToString(), COMMON.SessionManager.UserName, out retValue);
                    MachinesList.Rows.Remove(Row);
                }
                DisplayMessage = "Deleted Successfully";
                
            }
        }
        /// <summary>
        /// Usable without a view model. It sends this machine's formatted code and an address to
        /// action 5. It fails only when table 0's StatusID is "1" and table 1 has no rows; every
        /// other result returns true with an empty ErrMsg.
        /// </summary>
        public static bool CheckClientMachine(out string ErrMsg)
        {
            ErrMsg = "";
            long retValue;
            string strCode = new COMMON.ForwardProgress().GetFormattedCode();
            string address = "";
            IPAddress[] ips = Dns.GetHostAddresses(Dns.GetHostName());
            // Only the last address survives the loop. If two addresses are returned, the second
            // one is sent.
            foreach (IPAddress ip in ips)
            {
                address = ip.ToString();
            }
            DataSet ds = new DORDARIA.DBHandler.DBHandler().MachineLicense(5, true, strCode, address, out retValue);
            if (ds.Tables[0].Rows[0]["StatusID"].ToString() == "1" && ds.Tables[1].Rows.Count == 0)
            {
                ErrMsg = "Invalid Machine";
                return false;
            }
            return true;
        }
    }
}
