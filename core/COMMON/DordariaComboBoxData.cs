using System.Collections.ObjectModel;
using System.ComponentModel;
using Microsoft.Practices.Prism.Commands;

namespace DORDARIA.COMMON
{
    /// <summary>
    /// The items, selection and selection command behind a bound combo or list. Setting
    /// SelectedValue raises a change, so the bound control follows it, but it does not run
    /// SelectionChangedCommand; the view runs that when the user changes the selection.
    /// </summary>
    public class DordariaComboBoxData : INotifyPropertyChanged
    {
        public DordariaComboBoxData()
        {
            Items = new ObservableCollection<ComboBoxItems>();
        }

        public ObservableCollection<ComboBoxItems> Items { get; private set; }

        public DelegateCommand<string> SelectionChangedCommand { get; set; }

        private string _SelectedValue;
        public string SelectedValue
        {
            get { return _SelectedValue; }
            set
            {
                if (value == _SelectedValue)
                    return;
                _SelectedValue = value;
                OnPropertyChanged("SelectedValue");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
