/*
 * Edits which users are mapped to a site. COMBO lists the sites, and users move between two lists:
 * RightUsers holds the users mapped to the selected site and LeftUsers holds the rest.
 * OnComboChange reloads that split from the database whenever the site changes, the Left and Right
 * commands move one selected user at a time, and Save sends the RightUsers list as XML. All
 * database calls go through DBHandler.GetAccessRights with numeric action codes and the shared
 * company index LCDBIndex.
 */
using System;
using System.Linq;
using Microsoft.Practices.Prism.Commands;
using System.Data;
using DORDARIA.MODEL;

namespace DORDARIA.DB
{
    public class SiteUserMapViewModel : System.ComponentModel.INotifyPropertyChanged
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
        public DORDARIA.COMMON.DordariaComboBoxData COMBO { get; set; }
        public DORDARIA.COMMON.DordariaComboBoxData LeftUsers { get; set; }
        public DORDARIA.COMMON.DordariaComboBoxData RightUsers { get; set; }

        /// <summary>
        /// Site table with an added Linceses column, which is filled from
        /// ForwardProgress.SiteLicenses.
        /// </summary>
        public DataTable SitesList {get;set;}
        public SiteUserMapViewModel()
        {
            COMBO = new DORDARIA.COMMON.DordariaComboBoxData();
            LeftUsers = new DORDARIA.COMMON.DordariaComboBoxData();
            RightUsers = new DORDARIA.COMMON.DordariaComboBoxData();
            COMBO.SelectionChangedCommand = new DelegateCommand<string>(OnComboChange);
            ButtonClick = new DelegateCommand<string>(OnButtonClick);
            long retValue;
            DBHandler.DBHandler DBH = new DBHandler.DBHandler();
            // Action 8 returns three tables that are used by position: table 0 lists sites for the
            // combo, table 1 lists all users, and table 2 becomes SitesList.
            DataSet ds = DBH.GetAccessRights(8, COMMON.ForwardProgress.LCDBIndex, out retValue);
            SitesList = ds.Tables[2];
            SitesList.Columns.Add("Linceses",typeof(int));
            for (int i = 0; i < SitesList.Rows.Count; i++)
            {
                // License counts are matched to rows by position, and rows past the end of
                // SiteLicenses keep DBNull. For example, three sites and two entries leave the
                // third row empty.
                if (i < DORDARIA.COMMON.ForwardProgress.SiteLicenses.Length)
                    SitesList.Rows[i]["Linceses"] = Convert.ToInt32(DORDARIA.COMMON.ForwardProgress.SiteLicenses[i]);
            }
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                COMBO.Items.Add(new DORDARIA.COMMON.ComboBoxItems(dr["SiteName"].ToString(), dr["SiteID"].ToString()));
            }
            foreach (DataRow dr in ds.Tables[1].Rows)
            {
                LeftUsers.Items.Add(new DORDARIA.COMMON.ComboBoxItems(dr["UserName"].ToString(), dr["UserID"].ToString()));
            }
            // Selects the first site and calls OnComboChange explicitly, so RightUsers starts
            // filled with that site's mapped users.
            if (COMBO.Items.Count > 0)
            {
                COMBO.SelectedValue = COMBO.Items[0].Value;
                OnComboChange(null);
            }
        }

        public void OnButtonClick(string sender)
        {
            string IDs;
            long retValue;
            int i;
            if (sender == "Save")
            {
                if (string.IsNullOrEmpty(COMBO.SelectedValue))
                {
                    DisplayMessage = "Please select site";
                    return;
                }
                IDs = string.Empty;
                foreach (COMMON.ComboBoxItems items in RightUsers.Items)
                {
                    // Each user in RightUsers becomes one R element. Two users with values 5 and 9
                    // give <XML><R ID="5"/><R ID="9"/></XML> after the wrap below.
                    IDs += "<R ID=\"" + items.Value + "\"/>";
                }
                // An empty RightUsers list stops the save, so a site is never saved with zero
                // users.
                if (IDs.Length == 0)
                {
                    DisplayMessage = "Please select users(s)";
                    return;
                }
                IDs = "<XML>" + IDs + "</XML>";
                DBHandler.DBHandler DBH = new DBHandler.DBHandler();
                // Action 10 stores the mapping for the selected site. Success is judged only by a
                // positive retValue.
                DBH.GetAccessRights(10, COMMON.ForwardProgress.LCDBIndex, COMBO.SelectedValue.ToString(), IDs, out retValue);
                if (retValue > 0)
                {
                    DisplayMessage = "Saved Successfully";
                }
                else
                {
                    DisplayMessage = "Error In Save";
                }
            }
            else if (sender == "Left")
            {
                // Moves the selected user from LeftUsers to RightUsers, then selects the item that
                // slid into its index, or the one before it if the last item was moved. For
                // example, with A, B, C and B selected, B moves and C becomes selected; moving C
                // instead selects B.
                if (!string.IsNullOrEmpty(LeftUsers.SelectedValue))
                {
                    for (i = 0; i < LeftUsers.Items.Count; i++)
                    {
                        if (LeftUsers.Items[i].Value == LeftUsers.SelectedValue)
                        {
                            RightUsers.Items.Add(LeftUsers.Items[i]);
                            LeftUsers.Items.RemoveAt(i);
                            if (i < LeftUsers.Items.Count)
                            {
                                LeftUsers.SelectedValue = LeftUsers.Items[i].Value;
                                return;
                            }
                            else
                            {
                                // When the list is now empty, i is 0 and no new selection is set.
                                if (i > 0)
                                {
                                    LeftUsers.SelectedValue = LeftUsers.Items[i - 1].Value;
                                }
                                return;
                            }
                        }
                    }
                }
            }
            else if (sender == "Right")
            {
                // Same as Left in the other direction: moves the selected user back to LeftUsers
                // and reselects in the same way.
                if (!string.IsNullOrEmpty(RightUsers.SelectedValue))
                {
                    for (i = 0; i < RightUsers.Items.Count; i++)
                    {
                        if (RightUsers.Items[i].Value == RightUsers.SelectedValue)
                        {
                            LeftUsers.Items.Add(RightUsers.Items[i]);
                            RightUsers.Items.RemoveAt(i);
                            if (i < RightUsers.Items.Count)
                            {
                                RightUsers.SelectedValue = RightUsers.Items[i].Value;
                                return;
                            }
                            else
                            {
                                if (i > 0)
                                {
                                    RightUsers.SelectedValue = RightUsers.Items[i - 1].Value;
                                }
                                return;
                            }
                        }
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Rebuilds both lists to match the selected site. An empty selection leaves them
        /// unchanged, and the sender argument is not used.
        /// </summary>
        private void OnComboChange(string sender)
        {
            if (!string.IsNullOrEmpty(COMBO.SelectedValue))
            {
                long retValue;
                DBHandler.DBHandler DBH = new DBHandler.DBHandler();
                // Action 9, given the site ID, returns the users mapped to that site in table 0.
                DataSet ds = DBH.GetAccessRights(9, COMMON.ForwardProgress.LCDBIndex, COMBO.SelectedValue, "", out retValue);
                // Moves every RightUsers item back to LeftUsers. The i++ in the body and the i--
                // in the header cancel out, so each pass takes index 0 until RightUsers is empty.
                for (int i = 0; i < RightUsers.Items.Count; i--)
                {
                    LeftUsers.Items.Add(RightUsers.Items[i]);
                    RightUsers.Items.RemoveAt(i);
                    i++;
                }
                for (int i = 0; i < LeftUsers.Items.Count; i++)
                {
                    // The filter is built from the item value, so values must be valid in a
                    // DataTable expression, such as plain numbers.
                    DataRow[] Selrows = ds.Tables[0].Select("UserID=" + LeftUsers.Items[i].Value);
                    if (Selrows.Length > 0)
                    {
                        RightUsers.Items.Add(LeftUsers.Items[i]);
                        LeftUsers.Items.RemoveAt(i);
                        // Steps back after RemoveAt so the item that shifted into index i is
                        // checked too. Without this, every user right after a moved one would be
                        // skipped.
                        i--;
                    }
                }
            }
        }
    }
}
