/*
 * Exposes the main window's selected type name and a way to reload its records.
 */
namespace StatusMapViewer.ViewModel
{
    public interface IMainWindowViewModel
    {
        string SelectedType { get; }

        void Refresh();
    }
}
