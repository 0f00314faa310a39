/*
 * Scrolls the associated ListView to its selected item on each selection change. When the list is
 * a ReportList, it also reapplies ReportGridColumns bindings to the Grid inside the owner of the
 * newly selected row and of the previously selected row. Prevselind carries the previous row's
 * index from one event to the next. The handler is hooked in OnAttached and unhooked in
 * OnDetaching.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using DORDARIA.COMMON.REVENUREPORTS;
using System.Windows.Media;

namespace DORDARIA.VIEW.Behavior
{
    /// <summary>
    /// Expects that a ListView be the associated object
    /// </summary>
    public class ListViewScrollintoView : Behavior<ListView>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            //we got the ListView, attach to the "SelectionChanged" event
            this.AssociatedObject.SelectionChanged += this.AssociatedObject_SelectionChanged;            
        }

        /// <summary>
        /// Index of the last selected ReportRow, -1 until a ReportList selection is seen; it is set
        /// only for ReportList senders.
        /// </summary>
        int Prevselind = -1;
        void AssociatedObject_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //check if the object is a ListView, might cause an error elsewhere if not
            if (sender is ListView && ((ListView)sender).SelectedItem != null)
            {                
                ((ListView)sender).ScrollIntoView(((ListView)sender).SelectedItem);
                if (sender is DORDARIA.COMMON.REVENUREPORTS.ReportList)
                {                    
                    // Rebinding the new row is skipped only when the old and new rows both have
                    // DataRows from different tables: moving between rows of two tables skips it,
                    // while a first selection or a move within one table rebinds.
                    if (!(e.RemovedItems.Count > 0 && e.RemovedItems[0] is ReportRow && ((ReportRow)e.RemovedItems[0]).DataRow!= null && ((ReportRow)e.AddedItems[0]).DataRow != null && ((ReportRow)e.RemovedItems[0]).DataRow.Table != ((ReportRow)e.AddedItems[0]).DataRow.Table))
                    {
                        try
                        {
                            Grid childGrid = VisualTreeHelper.GetChild(((ReportRow)((ReportList)sender).SelectedItem).Owner, 0) as Grid;
                            ReportGridColumns.setBinding(childGrid);
                        }
                        catch
                        {

                        }
                    }

                    //Resetting previous item
                    if (Prevselind >= 0 && ((ReportList)sender).Items.Count > Prevselind && ((ReportList)sender).Items[Prevselind] != null && ((ReportList)sender).Items[Prevselind] is ReportRow)
                    {
                        try
                        {
                            Grid childGrid = VisualTreeHelper.GetChild(((ReportRow)((ReportList)sender).Items[Prevselind]).Owner, 0) as Grid;
                            ReportGridColumns.setBinding(childGrid);
                        }
                        catch
                        {

                        }
                    }
                    // Stored after both rebinds so the next change can reset this row; a selection
                    // cleared to null skips the whole block, so the old index stays.
                    Prevselind = ((ReportList)sender).SelectedIndex;
                }
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.SelectionChanged -= this.AssociatedObject_SelectionChanged;
        }
    }
}
