/*
 * Refresh maps the selected type name to a supported Type, reads all its records through the
 * status map manager, and keeps its readable, non-indexed properties. Filter then builds a
 * DataTable from those cached records and properties, so filtering never rereads storage.
 * Selecting a type runs Refresh, and Clear DB deletes every record of the selected type before
 * refreshing. Export reads every Asset, keeps those of the chosen asset type, and writes them as
 * an .xlsx file in the temporary folder. Every command is a RelayCommand.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.DataModels;
using FileWriting.Excel;
using Newtonsoft.Json;
using RedisItemViewer.ViewModel;
using StatusMapViewer.Business;
using StatusMapViewer.ComponentModel;

namespace StatusMapViewer.ViewModel
{
    /// <summary>
    /// The records of the selected type in the status map, as a table that can be filtered, and
    /// the export of the assets of one asset type.
    /// </summary>
    public class MainWindowViewModel : WindowViewModelBase, IMainWindowViewModel
    {
        private readonly IStatusMapManager _statusMapManager;
        private readonly IExcelWriter _excelWriter;
        /// <summary>
        /// Records of the selected type as last read by Refresh; Filter works on this list only.
        /// </summary>
        private List<object> _records = new List<object>();
        /// <summary>
        /// These properties give both the filter choices and the table's columns, in the same order
        /// as the values put in each row.
        /// </summary>
        private PropertyInfo[] _properties = Array.Empty<PropertyInfo>();
        private DataTable _dataGridSource;
        private string _statusText;
        private string _selectedFilterProperty;
        private string _filterText;
        private AssetTypeViewModel _selectedAssetType;

        public MainWindowViewModel(IOpenKmlManager kml, IStatusMapManager statusMapManager, IExcelWriter excelWriter) : base(kml)
        {
            _statusMapManager = statusMapManager ?? throw new ArgumentNullException(nameof(statusMapManager));
            _excelWriter = excelWriter ?? throw new ArgumentNullException(nameof(excelWriter));
            WindowTitle = "Status Map Viewer";
            // The view lists names only; SelectedSystemType maps a name back to its Type.
            Types = SupportedTypes.GetTypes().Select(t => t.Name).ToList();
            AssetTypes = Enum.GetNames<AssetType>().Select(n => new AssetTypeViewModel(n)).ToList();
            // Preselects the first asset type, so Export has a choice before the user picks one.
            _selectedAssetType = AssetTypes[0];
            FilterCommand = new RelayCommand(Filter);
            RefreshCommand = new RelayCommand(Refresh);
            ClearCommand = new RelayCommand(() =>
            {
                // With the text cleared, Filter shows all records whatever property is selected.
                FilterText = null;
                Filter();
            });
            ClearDbCommand = new RelayCommand(() =>
            {
                // Deletes the stored records of the selected type, then rereads them so the table
                // matches storage.
                _statusMapManager.Clear(SelectedSystemType);
                Refresh();
            });
            ExportCommand = new RelayCommand(Export);
        }

        public List<string> Types { get; }

        /// <summary>
        /// Selecting a type shows its records.
        /// </summary>
        public override string SelectedType
        {
            get => base.SelectedType;
            set
            {
                base.SelectedType = value;
                Refresh();
            }
        }

        public DataTable DataGridSource
        {
            get => _dataGridSource;
            private set
            {
                SetProperty(ref _dataGridSource, value);
                // RowCount has no field of its own, so its change is announced with each new
                // table.
                OnPropertyChanged(nameof(RowCount));
            }
        }

        public int RowCount => DataGridSource?.Rows.Count ?? 0;

        public string StatusText { get => _statusText; private set => SetProperty(ref _statusText, value); }

        public List<string> FilterProperties => _properties.Select(p => p.Name).ToList();

        public string SelectedFilterProperty { get => _selectedFilterProperty; set => SetProperty(ref _selectedFilterProperty, value); }

        public string FilterText { get => _filterText; set => SetProperty(ref _filterText, value); }

        public List<AssetTypeViewModel> AssetTypes { get; }

        public AssetTypeViewModel SelectedAssetType { get => _selectedAssetType; set => SetProperty(ref _selectedAssetType, value); }

        public ICommand FilterCommand { get; }

        public ICommand RefreshCommand { get; }

        public ICommand ClearCommand { get; }

        public ICommand ClearDbCommand { get; }

        public ICommand ExportCommand { get; }

        /// <summary>
        /// Throws InvalidOperationException, as First does, when no supported type has the selected
        /// name.
        /// </summary>
        private Type SelectedSystemType => SupportedTypes.GetTypes().First(t => t.Name == SelectedType);

        /// <summary>
        /// Reads the selected type's records again; the first type when none is selected.
        /// </summary>
        public void Refresh()
        {
            if (SelectedType == null)
            {
                // Writes the base property, so the overriding setter does not call Refresh again
                // from inside Refresh.
                base.SelectedType = Types[0];
            }

            var type = SelectedSystemType;
            _records = _statusMapManager.Get(type);
            // Indexers are left out because GetValue(r) is called below without index arguments.
            _properties = type.GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0).ToArray();
            // The whole record list becomes the item that Open hands to the KML manager, keyed by
            // the type name on the next line.
            SelectedItem = _records;
            _selectedItemKey = SelectedType;
            // FilterProperties is computed from _properties, so the view must be told it changed.
            OnPropertyChanged(nameof(FilterProperties));
            Filter();
        }

        /// <summary>
        /// Shows the records whose chosen property contains the filter text, a column per property
        /// and, last, the record's JSON, which the view hides.
        /// </summary>
        private void Filter()
        {
            // When no property matches, for example a name left over from the previous type, no
            // filtering is done.
            var property = _properties.FirstOrDefault(p => p.Name == SelectedFilterProperty);
            // For example, with FilterText "ab" on property Name, a record whose Name is "xABy" is
            // kept, and one whose Name is null is dropped.
            var rows = string.IsNullOrEmpty(FilterText) || property == null
                ? _records
                : _records.Where(r => property.GetValue(r)?.ToString()?.Contains(FilterText, StringComparison.OrdinalIgnoreCase) == true).ToList();

            var table = new DataTable(SelectedType);
            // Nullable properties become columns of their underlying type, because DataColumn
            // throws NotSupportedException for Nullable<T>.
            table.Columns.AddRange(_properties.Select(p => new DataColumn(p.Name, p.PropertyType.GetTypeOrUnderlyingType())).ToArray());
            table.Columns.Add("Json", typeof(string));
            // Each row holds the values in _properties order followed by the JSON, matching the
            // columns added above.
            rows.ForEach(r => table.Rows.Add(_properties.Select(p => p.GetValue(r)).Append(JsonConvert.SerializeObject(r)).ToArray()));
            DataGridSource = table;
            // For example, "Asset: 3 of 10" when three of ten records pass the filter.
            StatusText = $"{SelectedType}: {rows.Count} of {_records.Count}";
        }

        private void Export()
        {
            // Enum.Parse throws ArgumentException when the description is not an AssetType name.
            var type = Enum.Parse<AssetType>(SelectedAssetType.Description);
            var assets = _statusMapManager.Get(typeof(Asset)).Cast<Asset>().Where(a => a.Type == type).ToList();
            // The file is named after the asset type, so each export of that type overwrites the
            // one before.
            var file = Path.Combine(Path.GetTempPath(), $"{type}.xlsx");
            File.WriteAllBytes(file, _excelWriter.WriteToByteArray(assets, type.ToString()));
            StatusText = $"Exported {assets.Count} assets to {file}";
        }
    }
}
