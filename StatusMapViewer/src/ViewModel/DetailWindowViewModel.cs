/*
 * Turns an arbitrary object into a DataTable for the detail grid, choosing a layout from the
 * object's shape. Lists and dictionaries give one row per element. A value of a system type gives
 * a single-column table. Any other object gives one row, with a column for each readable,
 * non-indexed property. Load records the title and selection, builds the table through the private
 * helpers, then raises change notifications so the bindings reread the table and the row count.
 */
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Windows;
using RedisItemViewer.ViewModel;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.DataModels;
using System;
using System.Data;
using Braroro.Elvovia.Libs.Serialization;

namespace StatusMapViewer.ViewModel
{
    public class DetailWindowViewModel : WindowViewModelBase,
        IDetailWindowViewModel

    {
        #region Constructors

        /// <summary>
        /// The manager is passed straight to the base class, and nothing else is set up here.
        /// </summary>
        public DetailWindowViewModel(IOpenKmlManager kml) : base(kml)
        {

        }

        public DataTable DataGridSource { get; private set; }

        /// <summary>
        /// This property is computed, so it raises no notification of its own; Load raises one
        /// after each rebuild. It is zero until a table exists.
        /// </summary>
        public int RowCount => DataGridSource?.Rows.Count ?? 0;

        #endregion Constructors

        #region Interface
        public void Load(string type, string title, object value)
        {
            WindowTitle = title;
            SelectedType = type;
            SelectedItem = value;

            _selectedItemKey = title;
            if (value is IList list)
            {
                LoadList(list);
            }
            else if (value is IDictionary dictionary)
            {
                // The dictionary's entries are enumerated as objects and shown as a list, one row
                // per entry.
                LoadList(dictionary.Cast<object>().ToList());
            }
            else if (value.GetType().IsSystem())
            {
                LoadSystem(value);
            }
            else
            {
                LoadUnique(value);
            }


            // These notifications come only after the table has been replaced, so the grid rebinds
            // to the finished table.
            OnPropertyChanged(nameof(DataGridSource));
            OnPropertyChanged(nameof(RowCount));
        }

        #endregion Interface

        #region privates
        private void LoadSystem(object value)
        {
            var ds = new DataSet();
            DataGridSource = ds.Tables.Add("DT");
            // The table has one column, named and typed after the value's runtime type, and one
            // row holding the value.
            DataGridSource.Columns.Add(value.GetType().Name, value.GetType());
            DataGridSource.Rows.Add(value);

        }

        private void LoadUnique(object value)
        {
            // For example, an object with properties Id and Name gives columns Id and Name, and
            // the single row holds its two values in that order.
            PropertyInfo[] props = GetProperties(value.GetType());
            if (props == null)
            {
                return;
            }

            DataGridSource = GetDataSet(props);
            DataGridSource.Rows.Add(props.Select(p => p.GetValue(value, null)).ToArray());
        }

        private void LoadList(IList value)
        {
            var items = value.Cast<object>().ToList();
            // Null elements are skipped when choosing the type, so a list of null followed by x is
            // typed after x.
            var type = items.Where(x => x != null).Select(x => x.GetType().GetTypeOrUnderlyingType()).FirstOrDefault();
            // Elements of a system type (strings, numbers...) are shown as values, one a row, as
            // LoadSystem shows a single one.
            if (type != null && type.IsSystem())
            {
                DataGridSource = new DataSet().Tables.Add("DT");
                DataGridSource.Columns.Add(type.Name, type);
                items.ForEach(x => DataGridSource.Rows.Add(x));
                return;
            }

            // Columns come from the first non-null element's type; an empty or all-null list
            // yields no table, and a null element an empty row.
            PropertyInfo[] props = GetProperties(type);

            if (props == null)
            {
                return;
            }

            DataGridSource = GetDataSet(props);

            items.ForEach(x =>
            {
                DataGridSource.Rows.Add(props.Select(p => x == null ? null : p.GetValue(x, null)).ToArray());
            });
        }

        private PropertyInfo[] GetProperties(Type type)
        {
            if (type == null)
            {
                return null;
            }

            // Only readable public properties without index parameters become columns, because an
            // indexer cannot be read without arguments. A null type returns null, which callers
            // treat as a signal to leave the table unchanged.
            return type.GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0).ToArray();
        }
        private DataTable GetDataSet(PropertyInfo[] properties)
        {
            var ds = new DataSet();
            var table = ds.Tables.Add("DT");
            // Each column is typed after its property, a nullable one after its underlying type, so
            // rows must supply values in this same property order.
            table.Columns.AddRange(properties.Select(x => new DataColumn(x.Name, x.PropertyType.GetTypeOrUnderlyingType())).ToArray());
            return table;
        }
        #endregion privates
    }
}
