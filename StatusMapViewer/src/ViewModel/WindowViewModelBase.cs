using System;
using System.Windows.Input;
using StatusMapViewer.ComponentModel;

namespace RedisItemViewer.ViewModel
{
    /// <summary>
    /// What both windows show: a title, the type and the item on view, and Open, which hands the
    /// item to the KML manager under its key.
    /// </summary>
    public abstract class WindowViewModelBase : ObservableObject
    {
        private string _windowTitle;
        private string _selectedType;
        private object _selectedItem;

        protected string _selectedItemKey;

        protected WindowViewModelBase(IOpenKmlManager kml)
        {
            if (kml == null)
            {
                throw new ArgumentNullException(nameof(kml));
            }

            OpenCommand = new RelayCommand(() => kml.Open(_selectedItemKey, SelectedItem));
        }

        public string WindowTitle { get => _windowTitle; set => SetProperty(ref _windowTitle, value); }

        public virtual string SelectedType { get => _selectedType; set => SetProperty(ref _selectedType, value); }

        public object SelectedItem { get => _selectedItem; set => SetProperty(ref _selectedItem, value); }

        public ICommand OpenCommand { get; }
    }
}
