/*
 * Code-behind for a window that shows one value as a grid through the detail view model.
 * Double-clicking a grid cell that holds a value opens another window of this same class on that
 * value, so nested collections can be drilled into one window at a time. Both Load and the
 * double-click handler log any exception and show it in a message box.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using StatusMapViewer.ViewModel;

using System.Windows.Controls;
using Braroro.Elvovia.Libs.Serialization;

namespace StatusMapViewer.View
{
    /// <summary>
    /// Interaction logic for DetailWindow.xaml
    /// </summary>
    public partial class CollectionWindow : Window
    {

        #region Constructors

        public CollectionWindow()
        {
            InitializeComponent();

            // The view model comes from the factory, but it becomes the DataContext only after
            // Load has filled it.
            ViewModel = DependencyFactory.Instance.Resolve<IDetailWindowViewModel>();
        }

        public IDetailWindowViewModel ViewModel { get; private set; }

        public void Load(string type, string title, object value)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // The work is queued to a task but runs back on the UI thread, because the
                    // view model builds the bound DataTable and DataContext belongs to the window.
                    // Exceptions from the invoked delegate surface in the catch below.
                    Dispatcher.Invoke(() =>
                    {
                        ViewModel.Load(type, title, value);
                        DataContext = ViewModel;
                    });
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                    MessageBox.Show(ex.Message);
                }
            });
        }

        #endregion Constructors

        private void OnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var grid = sender as DataGrid;

                if (grid?.SelectedItem == null)
                {
                    return;
                }

                var rv = (DataRowView)grid.SelectedItem;

                // The column's place among the generated columns is its ItemArray index, even after
                // the user reorders the columns.
                var col = grid.Columns.IndexOf(grid.CurrentCell.Column);

                var val = rv.Row.ItemArray[col];
                // Empty cells open nothing.
                if (val == null || val is DBNull)
                {
                    return;
                }

                var cw = new CollectionWindow();
                // The child window is titled with the row's first column value and typed after the
                // runtime type name of the cell value.
                cw.Load(val.GetType().Name, rv.Row.ItemArray[0]?.ToString(), val);
                cw.Show();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message, ex);
                MessageBox.Show(ex.Message);
            }
        }
    }
}
