/*
 * Declares an observable view model that derives from ObservableObject and adds no members.
 */
using StatusMapViewer.ComponentModel;

namespace StatusMapViewer.ViewModel
{

    public class DataGridRedisItemViewModel: ObservableObject
    {
    }
}
