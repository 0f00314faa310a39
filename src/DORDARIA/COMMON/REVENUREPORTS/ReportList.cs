using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DORDARIA.COMMON.REVENUREPORTS
{
    /// <summary>
    /// A report's list of rows, each a ReportRow. Nothing in this program creates one; the
    /// ListViewScrollintoView behaviour handles it.
    /// </summary>
    public class ReportList : ListView
    {
    }

    /// <summary>
    /// One report row: its data and the element that shows it, whose first child is the row's
    /// grid of cells.
    /// </summary>
    public class ReportRow
    {
        public DataRow DataRow { get; set; }
        public FrameworkElement Owner { get; set; }
    }

    public static class ReportGridColumns
    {
        /// <summary>
        /// Reads the row's cells again from their bound data.
        /// </summary>
        public static void setBinding(Grid grid)
        {
            foreach (UIElement child in grid.Children)
            {
                BindingExpression binding = BindingOperations.GetBindingExpression(child, TextBlock.TextProperty);
                if (binding != null)
                    binding.UpdateTarget();
            }
        }
    }
}
