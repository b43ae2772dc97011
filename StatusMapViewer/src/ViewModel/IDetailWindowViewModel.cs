/*
 * Declares how a detail window's view model receives one value to show.
 */
namespace StatusMapViewer.ViewModel
{
    public interface IDetailWindowViewModel
    {
        void Load(string type, string title, object value);
    }
}
