using System.Collections.ObjectModel;
using System.Threading;

namespace DORDARIA.COMMON
{
    /// <summary>
    /// An ObservableCollection that a worker thread may clear and add to while a view shows it:
    /// each change is sent to the synchronization context of the thread that created the
    /// collection (the UI thread), so its change events reach the view there.
    /// </summary>
    public class ThreadSafeObservableCollection<T> : ObservableCollection<T>
    {
        private readonly SynchronizationContext context = SynchronizationContext.Current;

        private void Run(SendOrPostCallback change)
        {
            if (context == null)
                change(null);
            else
                context.Send(change, null);
        }

        protected override void InsertItem(int index, T item)
        {
            Run(delegate { base.InsertItem(index, item); });
        }

        protected override void ClearItems()
        {
            Run(delegate { base.ClearItems(); });
        }
    }
}
