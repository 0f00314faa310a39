using System.Windows;

namespace DORDARIA.DB
{
    /// <summary>
    /// The program's start: it opens the Login window.
    /// </summary>
    public partial class App : Application
    {
    }
}
