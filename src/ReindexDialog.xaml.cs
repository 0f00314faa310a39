/*
 * Reindexes database tables for the companies ticked in the given DataView, on a BackgroundWorker
 * so the window stays responsive. Start_Click reads the history option and starts the worker. For
 * each ticked company, DoWork calls ReIndexing once to list its tables and then once per table,
 * writing progress into the ReIndex view model that the window binds to. Closing the window
 * requests cancellation, and the completion handler re-enables the controls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using DORDARIA.COMMON;
using System.ComponentModel;
using System.Collections;

namespace DORDARIA.DB
{
	/// <summary>
	/// Interaction logic for ReindexDialog.xaml
	/// </summary>
	public partial class ReindexDialog : Window
	{
		ReIndex obj = new ReIndex();
		BackgroundWorker bg = new BackgroundWorker();
        DataView dv = null;
        /// <summary>
        /// Copied from chkHistory on the UI thread in Start_Click, because DoWork runs on a worker
        /// thread and reads this field instead of the control.
        /// </summary>
        bool AllowHistoryTables = false;
		public ReindexDialog(DataView dv)
		{
			this.InitializeComponent();

            this.dv = dv;

			bg.WorkerSupportsCancellation = true;
			bg.DoWork += new DoWorkEventHandler(bg_DoWork);
			bg.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bg_RunWorkerCompleted);

			obj = new ReIndex();
			this.DataContext = obj;
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void Start_Click(object sender, RoutedEventArgs e)
		{
			obj.DisplayMessage = "";
			// Disabling Start keeps RunWorkerAsync from being called again while the worker is
			// busy, which BackgroundWorker rejects with an exception.
			btnStart.IsEnabled = false;
            chkHistory.IsEnabled = false;
            AllowHistoryTables = chkHistory.IsChecked.Value;
			bg.RunWorkerAsync();
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// Only requests cancellation; the window still closes at once, and DoWork stops at its
			// next check between tables.
			if (bg.IsBusy == true)
			{
				bg.CancelAsync();
			}
			base.OnClosing(e);
		}

		void bg_DoWork(object sender, DoWorkEventArgs e)
		{
			if (sender != null)
			{
				// Fixes the worker thread's culture, so conversions and text built on this thread
				// don't follow the user's regional settings.
				System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
			}
			
            int CurCompany = 0;
            int CompanyCount = 0;
            DORDARIA.DBHandler.DBHandler dbObj = new DORDARIA.DBHandler.DBHandler();
            string MasterString = null;
            long MasterLong = 0;

            for (int i = 0; i < dv.Count; i++)
            {
                // Rows not ticked in the Select column are skipped; Select text other than True or
                // False makes Convert.ToBoolean throw, which ends the run with e.Error set.
                if (Convert.ToBoolean(dv[i]["Select"].ToString()) == false)
                    continue;

                obj.DisplayMessage = "Executing Company : " + dv[i]["Name"].ToString();
                obj.ReIndexTableList.Clear();
                ArrayList arrlst = new ArrayList();
                // Argument slots: 0 is the process code, 1 the company ID, 2 a table name (empty
                // for the listing call), 3 and 4 the two flags; the per-table calls below reuse
                // this list with slots 0 and 2 changed.
                arrlst.Add(Convert.ToInt32(REINDEXPROCESS.GetTables_Indexinfo));
                arrlst.Add(dv[i]["CompanyID"].ToString());
                arrlst.Add(string.Empty);
                arrlst.Add(1); //Calculate
                arrlst.Add(1); // Update

                CurCompany++;
                System.Data.DataSet ds = dbObj.ReIndexing(0, arrlst, ref MasterString, ref MasterLong);
                // MasterLong above zero is taken as success; otherwise MasterString is logged and
                // none of the company's tables are processed.
                if (MasterLong > 0)
                {
                    int iCount = 1;
                    foreach (DataRow dsrow in ds.Tables[0].Rows)
                    {
                        ReIndexTable entity = new ReIndexTable();
                        entity.TableName = dsrow["table_name"].ToString();
                        // Tables whose upper-cased name ends in HISTORY are dropped unless history
                        // tables were allowed. Sno counts only kept tables, so for A, SalesHistory
                        // and C the rows get 1 and 2.
                        if (AllowHistoryTables == true || entity.TableName.ToUpper().EndsWith("HISTORY") == false)
                        {
                            entity.Sno = iCount.ToString();
                            obj.ReIndexTableList.Add(entity);
                            iCount++;
                        }
                    }

                    arrlst[0] = Convert.ToInt32(REINDEXPROCESS.Execute_Indexinfo);
                    foreach (ReIndexTable entity in obj.ReIndexTableList)
                    {

                        // Cancellation is checked only before each table call, so a call already
                        // running finishes first.
                        if (bg.CancellationPending == true)
                        {
                            e.Cancel = true;
                            return;
                        }

                        obj.SelectedRow = entity;
                        entity.Status = "Executing...";

                        arrlst[2] = entity.TableName;
                        dbObj.ReIndexing(0, arrlst, ref MasterString, ref MasterLong);
                        if (MasterLong > 0)
                        {
                            entity.Status = "Completed";
                        }
                        else
                        {
                            entity.Status = "Error: " + MasterString;
                        }
                    }
                    CompanyCount++;
                }
                else
                {
                    Logger.ErrorLog("DB AdminOptions", "Re-Index", "Company ID" + dv[i]["CompanyID"].ToString() + " Message" + MasterString);
                }
            }
		}

		/// <summary>
		/// Also runs after a cancel. The message says "Completed" even then, unless the run ended
		/// with an error.
		/// </summary>
		void bg_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			obj.DisplayMessage = e.Error == null ? "Completed" : "Error: " + e.Error.Message;
			btnStart.IsEnabled = true;
			chkHistory.IsEnabled = true;
		}
    }


	public class ReIndex : INotifyPropertyChanged
	{
		ThreadSafeObservableCollection<ReIndexTable> _ReIndexTableList = new ThreadSafeObservableCollection<ReIndexTable>();
		public ThreadSafeObservableCollection<ReIndexTable> ReIndexTableList
		{
			get { return _ReIndexTableList; }
			set
			{
				if (value == _ReIndexTableList)
					return;
				_ReIndexTableList = value;
				OnPropertyChanged("ReIndexTableList");
			}
		}

		ReIndexTable _SelectedRow;
		public ReIndexTable SelectedRow
		{
			get { return _SelectedRow; }
			set
			{
				if (value == _SelectedRow)
					return;
				_SelectedRow = value;
				OnPropertyChanged("SelectedRow");
			}
		}


		bool _MessageVisibility;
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
		
		string _DisplayMessage;
		public string DisplayMessage
		{
			get { return _DisplayMessage; }
			set
			{
				if (value == _DisplayMessage)
					return;
				_DisplayMessage = value;
				// A null or empty message sets MessageVisibility false, anything else true, and
				// that change is notified before DisplayMessage itself.
				MessageVisibility = (string.IsNullOrEmpty(_DisplayMessage) == true ? false : true);
				OnPropertyChanged("DisplayMessage");
			}
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(string propertyName)
		{
			// The handler is copied to a local so an unsubscribe between the null check and the
			// call cannot make it null.
			PropertyChangedEventHandler handler = this.PropertyChanged;
			if (null != handler)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}


		#endregion
	}
	
    /// <summary>
    /// One row of the reindex list: Sno and TableName raise no change notice and are set before the
    /// entity is added, while Status notifies so each row updates as its table runs.
    /// </summary>
    public class ReIndexTable : INotifyPropertyChanged
    {
		public string Sno { get; set; }
		public string TableName { get; set; }
		string _Status = "";
		public string Status 
		{
			get { return _Status; }
			set
			{
				if (value == _Status)
					return;
				_Status = value;
				OnPropertyChanged("Status");
			}
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = this.PropertyChanged;
			if (null != handler)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}


		#endregion
	}


}
