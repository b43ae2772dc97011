using System.Windows;

namespace StatusMapViewer
{
    /// <summary>
    /// Starts with MainWindow.
    /// </summary>
    public partial class App : Application
    {
    }
}
