// Stand-in for the Extended WPF Toolkit's Microsoft.Windows.Controls.TimePicker (not served by a registry
// here): a text box that shows and reads a time of day as HH:mm.
using System;
using System.Globalization;
using System.Windows.Controls;

namespace Microsoft.Windows.Controls
{
    public class TimePicker : TextBox
    {
        public DateTime? Value
        {
            get
            {
                DateTime time;
                if (DateTime.TryParseExact(Text, "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                    return time;
                return null;
            }
            set { Text = value.HasValue ? value.Value.ToString("HH:mm", CultureInfo.InvariantCulture) : string.Empty; }
        }

        public DateTime Time
        {
            get { return Value ?? DateTime.Today; }
        }
    }
}
