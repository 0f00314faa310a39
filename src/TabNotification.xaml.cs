/*
 * Edits the appSettings of a notifications service config file kept in a folder the user picks.
 * The folder is remembered in personal settings under NOTIFCONFIG and loaded silently when the
 * control is built. LoadConfig copies add key/value entries into the form fields. btnSave_Click
 * validates the fields, rereads the file, writes each key through SetConfigValue and saves the
 * file.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.Xml;
using DORDARIA.COMMON;

namespace DORDARIA.DB
{
	public partial class TabNotification : UserControl
	{
		/// <summary>
		/// Holds the appSettings node found by the last save; LoadConfig uses its own local
		/// instead.
		/// </summary>
		XmlNode xappSettings = null;

		public TabNotification()
		{
			this.InitializeComponent();

			Util.UpdatePersonalize();

			if (SessionManager.PersonalSettings.ContainsKey("NOTIFCONFIG") == true)
			{
				txtNotifPath.Text = SessionManager.PersonalSettings["NOTIFCONFIG"];
				// Loads silently at startup, so a remembered folder that no longer holds the file
				// shows no message.
				LoadConfig(true);
			}
		}

		void LoadConfig(bool IgnoreMsg  = false)
		{
			XmlDocument xDoc = new XmlDocument();
			// With no resolver, Load does not fetch external DTDs or entities named in the file.
			xDoc.XmlResolver = null;
			try
			{
				xDoc.Load(txtNotifPath.Text + "\\DORDARIA.NOTIFICATIONS.exe.config");
			}
			catch(Exception ex)
			{
                if (IgnoreMsg == false)
                {
                    MessageBox.Show("XML Load Error: " + ex.Message);
                }
				return;
			}

			XmlNode xappSettings = xDoc.DocumentElement.SelectSingleNode("appSettings");
			if (xappSettings == null)
			{
				if (IgnoreMsg == false)
				{
					MessageBox.Show("XML Load Error: appSettings not found");
				}
				return;
			}

			// Only these two controls are reset; other fields keep their previous values when the
			// file lacks their key.
			chkBackupDBCompressed.IsChecked = false;
			txtBackupDBLocation.Text = string.Empty;
			
			foreach(XmlNode itm in xappSettings.ChildNodes)
			{
				// Element names match case-insensitively but keys match exactly. Entries without a
				// key or value, and unknown keys, are ignored; when a key repeats, the last entry
				// wins, matching SetConfigValue, which also writes the last one.
				if (string.Compare(itm.Name, "add", true) == 0 && itm.Attributes["key"] != null && itm.Attributes["value"] != null)
				{
					switch(itm.Attributes["key"].Value)
					{
						case "CompanyIndex": 
							txtCompanyIndex.Text = itm.Attributes["value"].Value; 
						break;

						case "DBServer": 
							txtDBServer.Text = itm.Attributes["value"].Value; 
						break;

						case "DBUserID": 
							txtDBUserID.Text = itm.Attributes["value"].Value; 
						break;

						case "DBPassword": 
							txtDBPassword.Password = itm.Attributes["value"].Value; 
						break;

						case "FileUploadsPath": 
							txtFileUploadsPath.Text = itm.Attributes["value"].Value; 
						break;

						case "LocationID": 
							txtLocationID.Text = itm.Attributes["value"].Value; 
						break;

						case "NotificationsInterval": 
							txtNotificationsInterval.Text = itm.Attributes["value"].Value; 
						break;

						case "PostEventsInterval": 
							txtPostEventsInterval.Text = itm.Attributes["value"].Value; 
						break;
						
						case "AuditTrialInterval": 
							txtAuditTrialInterval.Text = itm.Attributes["value"].Value; 
						break;
						
						case "BackupDBInterval": 
							txtBackupDBInterval.Text = itm.Attributes["value"].Value; 
						break;

						case "BackupDBTime": 
							txtBackupDBTime.Text = itm.Attributes["value"].Value; 
						break;

						case "BackupDBLocation": 
							txtBackupDBLocation.Text = itm.Attributes["value"].Value; 
						break;

						case "BackupDBCopies": 
							txtBackupDBCopies.Text = itm.Attributes["value"].Value; 
						break;

						case "BackupDBCompressed": 
                            // Only the text 1 ticks the box; any other value leaves the false set
                            // above.
                            if (itm.Attributes["value"].Value == "1")
							    chkBackupDBCompressed.IsChecked = true; 
						break;

                        case "BackupAttachments":
                            chkImageBackup.IsChecked = (itm.Attributes["value"].Value == "1");
                        break;
					}
				}
			}
		}

		private void btnSave_Click(object sender, RoutedEventArgs e)
		{
			int iVal = 0;

			if (File.Exists(txtNotifPath.Text + "\\DORDARIA.NOTIFICATIONS.exe.config") == false)
			{
				MessageBox.Show("Please select notification config file");
				return;
			}

			// Checks run in order and stop at the first bad field, so nothing is written unless
			// all pass; CompanyIndex and BackupDBCopies must be at least 1, while the intervals
			// may be 0.
			if (int.TryParse(txtCompanyIndex.Text, out iVal) == false || iVal <= 0)
			{
				MessageBox.Show("Invalid CompanyIndex");
				return;
			}
			else
			{
				// Writes back the parsed number so the file gets a normal form, e.g. " 007"
				// becomes "7".
				txtCompanyIndex.Text = iVal.ToString();
			}

			if (int.TryParse(txtNotificationsInterval.Text, out iVal) == false || iVal < 0)
			{
				MessageBox.Show("Invalid Notifications Interval");
				return;
			}
			else
			{
				txtNotificationsInterval.Text = iVal.ToString();
			}
			
			if (int.TryParse(txtPostEventsInterval.Text, out iVal) == false || iVal < 0)
			{
				MessageBox.Show("Invalid Post Events Interval");
				return;
			}
			else
			{
				txtPostEventsInterval.Text = iVal.ToString();
			}

			if (int.TryParse(txtAuditTrialInterval.Text, out iVal) == false || iVal < 0)
			{
				MessageBox.Show("Invalid Audit-Trial Interval");
				return;
			}
			else
			{
				txtAuditTrialInterval.Text = iVal.ToString();
			}

			if (int.TryParse(txtBackupDBInterval.Text, out iVal) == false || iVal < 0)
			{
				MessageBox.Show("Invalid Backup Days");
				return;
			}
			else
			{
				txtBackupDBInterval.Text = iVal.ToString();
			}

			iVal = 0;
			// An hour of the day from 0 to 23, so 24 is rejected.
			if (int.TryParse(txtBackupDBTime.Text, out iVal) == false || iVal < 0 || iVal > 23)
			{
				MessageBox.Show("Invalid Backup Time");
				return;
			}
			else
			{
				txtBackupDBTime.Text = iVal.ToString();
			}

			
			iVal = 0;
			if (int.TryParse(txtBackupDBCopies.Text, out iVal) == false || iVal <= 0)
			{
				MessageBox.Show("Invalid Backup Copies");
				return;
			}
			else
			{
				txtBackupDBCopies.Text = iVal.ToString();
			}

			// Only the uploads folder must exist; the backup location is saved as typed.
			if (string.IsNullOrEmpty(txtFileUploadsPath.Text) == true || Directory.Exists(txtFileUploadsPath.Text) == false)
			{
				MessageBox.Show("Select Valid File Upload Path / Image upload path");
				txtFileUploadsPath.Focus();
				return;
			}

			// The file is read again from disk, so entries the form does not show keep their
			// values and only the listed keys change.
			XmlDocument xDoc = new XmlDocument();
			xDoc.XmlResolver = null;
			try
			{
				xDoc.Load(txtNotifPath.Text + "\\DORDARIA.NOTIFICATIONS.exe.config");
			}
			catch(Exception ex)
			{
				MessageBox.Show("XML Load Error: " + ex.Message);
				return;
			}

			this.xappSettings = xDoc.DocumentElement.SelectSingleNode("appSettings");
			if (this.xappSettings == null)
			{
				MessageBox.Show("XML Load Error: appSettings not found");
				return;
			}

			// Keys missing from the file are appended at the end of appSettings by SetConfigValue.
			SetConfigValue(this.xappSettings, "CompanyIndex", txtCompanyIndex.Text);
			SetConfigValue(this.xappSettings, "DBServer", txtDBServer.Text);
			SetConfigValue(this.xappSettings, "DBUserID", txtDBUserID.Text);
			SetConfigValue(this.xappSettings, "DBPassword", txtDBPassword.Password);
			SetConfigValue(this.xappSettings, "FileUploadsPath", txtFileUploadsPath.Text);
			SetConfigValue(this.xappSettings, "LocationID", txtLocationID.Text);
			SetConfigValue(this.xappSettings, "NotificationsInterval", txtNotificationsInterval.Text);
			SetConfigValue(this.xappSettings, "PostEventsInterval", txtPostEventsInterval.Text);
			SetConfigValue(this.xappSettings, "AuditTrialInterval", txtAuditTrialInterval.Text);
			SetConfigValue(this.xappSettings, "BackupDBInterval", txtBackupDBInterval.Text);
			SetConfigValue(this.xappSettings, "BackupDBTime", txtBackupDBTime.Text);
			SetConfigValue(this.xappSettings, "BackupDBLocation", txtBackupDBLocation.Text);
			SetConfigValue(this.xappSettings, "BackupDBCopies", txtBackupDBCopies.Text);
			SetConfigValue(this.xappSettings, "BackupDBCompressed", (chkBackupDBCompressed.IsChecked.Value ? "1": "0"));
			SetConfigValue(this.xappSettings, "BackupAttachments", (chkImageBackup.IsChecked.Value ? "1" : "0"));
			try
			{
				xDoc.Save(txtNotifPath.Text + "\\DORDARIA.NOTIFICATIONS.exe.config");
				MessageBox.Show("Saved Successfully. Please restart notification service");
			}
			catch(Exception ex)
			{
				MessageBox.Show("XML Save Error: " + ex.Message);
			}
		}

		/// <summary>
		/// Updates the value of the last add element whose key matches, so of two LocationID
		/// entries only the second changes. With no match, it creates an add element with key and
		/// value attributes and appends it to appSettings.
		/// </summary>
		void SetConfigValue(XmlNode xappSettings, string Key, string Value)
		{
			XmlNodeList allNode = xappSettings.SelectNodes("add[@key='" + Key + "']");
			var xNode = allNode.Count > 0 ? allNode[allNode.Count - 1] : null;
			if (xNode == null)
			{
				xNode = xappSettings.OwnerDocument.CreateNode(XmlNodeType.Element, "add", "");
				XmlAttribute xa = xappSettings.OwnerDocument.CreateAttribute("key");
				xa.Value = Key;
				xNode.Attributes.Append(xa);
				xa = xappSettings.OwnerDocument.CreateAttribute("value");
				xa.Value = Value;
				xNode.Attributes.Append(xa);

				xappSettings.AppendChild(xNode);
			}
			else
			{
				xNode.Attributes["value"].Value = Value;
			}
		}

		private void NotifPath_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
			if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				txtNotifPath.Text = dlg.SelectedPath;
				// The caret moves to the end so the tail of a long path is in view.
				txtNotifPath.CaretIndex = txtNotifPath.Text.Length;
				txtNotifPath.Focus();

                // The chosen folder is remembered under NOTIFCONFIG for the constructor's next
                // load, then read with error messages shown.
                Util.SetPersonalize("NOTIFCONFIG", txtNotifPath.Text);
				LoadConfig();
			}
		}

		private void FileUploadsPath_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
			if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				txtFileUploadsPath.Text = dlg.SelectedPath;
				txtFileUploadsPath.CaretIndex = txtFileUploadsPath.Text.Length;
				txtFileUploadsPath.Focus();
			}
		}

		private void BackPath_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
			if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				txtBackupDBLocation.Text = dlg.SelectedPath;
				txtBackupDBLocation.CaretIndex = txtBackupDBLocation.Text.Length;
				txtBackupDBLocation.Focus();
			}
		}
	}
}
