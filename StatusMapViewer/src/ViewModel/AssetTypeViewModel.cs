/*
 * Wraps a single read-only description string that is set once through the constructor.
 */
using StatusMapViewer.ComponentModel;

namespace StatusMapViewer.ViewModel
{
    public class AssetTypeViewModel
    {
        public AssetTypeViewModel(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }
}
