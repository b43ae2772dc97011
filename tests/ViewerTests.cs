/*
 * Drives the status map viewer's view models against in-memory storage. A class fixture registers
 * the same modules the main window uses. Each test instance then resolves a main view model and
 * reseeds three assets. The tests cover type selection, filtering, clearing, Excel export, KML
 * output and how the detail grid shows different value shapes.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Braroro.Elvovia.Libs.DependencyInjection.Unity;
using Braroro.Elvovia.Libs.IO;
using Braroro.Elvovia.Libs.Serialization;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Config.Json;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Json.Newtonsoft;
using Braroro.Elvovia.TC.Libs.Logging.Serilog;
using Braroro.Elvovia.TC.Libs.MemoryStorage;
using Braroro.Elvovia.TC.Libs.MemoryStorage.StackExchange;
using ClosedXML.Excel;
using FileWriting.Excel;
using StatusMapViewer;
using StatusMapViewer.ViewModel;
using Xunit;

namespace EnterpriseApplications.Tests
{
    /// <summary>
    /// The viewer's factory set up as MainWindow sets it up.
    /// </summary>
    public sealed class ViewerFactory
    {
        /// <summary>
        /// xUnit builds this fixture once, before the class's first test, so every registration and
        /// Initialize are done before any Resolve in the tests.
        /// </summary>
        public ViewerFactory()
        {
            DependencyFactory.Instance.UseDependencyInjectionUnity();
            DependencyFactory.Instance.UseSerilog();
            DependencyFactory.Instance.UseIO();
            DependencyFactory.Instance.UseJsonConfigAdapter();
            DependencyFactory.Instance.UseJsonNewtonsoft();
            DependencyFactory.Instance.UseProtocolSerializer();
            DependencyFactory.Instance.UseAbstractions();
            DependencyFactory.Instance.UseSerialization();
            DependencyFactory.Instance.UseMemoryStorage();
            DependencyFactory.Instance.UseStackExchange();
            DependencyFactory.Instance.UseEPPlusExcelWriter();
            DependencyFactory.Instance.Initialize();
        }
    }

    public class ViewerTests : IClassFixture<ViewerFactory>
    {
        /// <summary>
        /// xUnit makes a new class instance per test, so each test gets its own view model, and
        /// this initializer runs before the constructor body uses it.
        /// </summary>
        private readonly MainWindowViewModel main = (MainWindowViewModel)DependencyFactory.Instance.Resolve<IMainWindowViewModel>();

        public ViewerTests()
        {
            // DeleteAll before Set gives every test the same three assets, even after another test
            // has cleared the store.
            var assets = DependencyFactory.Instance.Resolve<IMemoryStorageTypedProvider<Asset>>();
            assets.DeleteAll();
            assets.Set(new[]
            {
                new Asset { Uid = "a1", ExternalKey = "LSG-1", Type = AssetType.LightSignalGroup },
                new Asset { Uid = "a2", ExternalKey = "VSC-1", Type = AssetType.VisualSignalCore, Parameters = { new AssetParameter { Key = "Aspect", Value = 2L } } },
                new Asset { Uid = "a3", ExternalKey = "VSC-2", Type = AssetType.VisualSignalCore }
            });
            // Selecting Asset loads the seeded rows into the grid before each test body.
            main.SelectedType = "Asset";
        }

        [Fact]
        public void SelectingATypeShowsItsRecordsFromTheStatusMap()
        {
            Assert.Equal(new[] { "DiagnosticStatus", "Asset" }, main.Types);
            Assert.Equal(3, main.RowCount);
            Assert.Equal("Json", main.DataGridSource.Columns[^1].ColumnName);
            // Rows are not relied on to be in order; the Uids are sorted before comparing.
            Assert.Equal(new[] { "a1", "a2", "a3" }, main.DataGridSource.Rows.Cast<DataRow>().Select(r => (string)r["Uid"]).OrderBy(u => u));

            // Nothing is seeded for DiagnosticStatus, so switching to it must empty the grid.
            main.SelectedType = "DiagnosticStatus";
            Assert.Equal(0, main.RowCount);
        }

        [Fact]
        public void FilterKeepsMatchingRowsAndClearShowsAll()
        {
            main.SelectedFilterProperty = "ExternalKey";
            // Lowercase "vsc" is expected to match VSC-1 and VSC-2 but not LSG-1, leaving 2 rows.
            main.FilterText = "vsc";
            main.FilterCommand.Execute(null);
            Assert.Equal(2, main.RowCount);

            // Clear both restores all three rows and resets FilterText to null.
            main.ClearCommand.Execute(null);
            Assert.Equal(3, main.RowCount);
            Assert.Null(main.FilterText);
        }

        [Fact]
        public void ClearDatabaseRemovesTheSelectedTypeFromTheStatusMap()
        {
            // The count is read back from the provider to show the store itself is emptied, not
            // only the grid.
            main.ClearDbCommand.Execute(null);

            Assert.Equal(0, main.RowCount);
            Assert.Equal(0, DependencyFactory.Instance.Resolve<IMemoryStorageTypedProvider<Asset>>().Count);
        }

        [Fact]
        public void ExportWritesTheAssetsOfTheChosenTypeToExcel()
        {
            // Two of the three seeded assets have this type.
            main.SelectedAssetType = main.AssetTypes.Single(t => t.Description == "VisualSignalCore");
            main.ExportCommand.Execute(null);

            // The file is expected in the temp folder, named after the type, and the status text
            // must report its path.
            var file = Path.Combine(Path.GetTempPath(), "VisualSignalCore.xlsx");
            Assert.Contains(file, main.StatusText);
            var sheet = new XLWorkbook(file).Worksheet("VisualSignalCore");
            // The expected last used row of 3 counts the two VisualSignalCore assets plus one
            // further row.
            Assert.Equal(3, sheet.LastRowUsed().RowNumber());
        }

        [Fact]
        public void OpenWritesTheItemOnViewAsKml()
        {
            var file = Path.Combine(Path.GetTempPath(), "Asset.kml");
            // Deleting first means only a file written by this run can pass.
            File.Delete(file);

            main.OpenCommand.Execute(null);

            // One Placemark is expected per seeded asset; matching on LocalName ignores the KML
            // namespace.
            Assert.Equal(3, XDocument.Load(file).Descendants().Count(e => e.Name.LocalName == "Placemark"));
        }

        [Fact]
        public void DetailWindowShowsEachShapeOfValue()
        {
            var detail = (DetailWindowViewModel)DependencyFactory.Instance.Resolve<IDetailWindowViewModel>();

            // The null item still yields a row, so three items give three rows, with Key as the
            // first column.
            detail.Load("List", "list", new List<AssetParameter> { new AssetParameter { Key = "a" }, null, new AssetParameter { Key = "b" } });
            Assert.Equal((3, "Key"), (detail.RowCount, detail.DataGridSource.Columns[0].ColumnName));

            // A pair with a null value still counts as a row; the first row's Value column holds
            // 1.
            detail.Load("List", "nullable", new List<KeyValuePair<string, int?>> { new("a", 1), new("b", null) });
            Assert.Equal((2, 1), (detail.RowCount, (int)detail.DataGridSource.Rows[0]["Value"]));

            // Plain strings go one per row in column 0.
            detail.Load("List", "strings", new List<string> { "ab", "c" });
            Assert.Equal((2, "c"), (detail.RowCount, (string)detail.DataGridSource.Rows[1][0]));

            // Three entries give three rows in two columns.
            detail.Load("Dictionary", "dictionary", new Dictionary<string, int> { ["x"] = 1, ["y"] = 2, ["z"] = 3 });
            Assert.Equal((3, 2), (detail.RowCount, detail.DataGridSource.Columns.Count));

            // A single scalar becomes one row with the value in column 0.
            detail.Load("Int32", "value", 5);
            Assert.Equal((1, 5), (detail.RowCount, (int)detail.DataGridSource.Rows[0][0]));

            // A single object gives one row whose Uid column holds a9, and the second argument
            // becomes the window title.
            detail.Load("Asset", "asset", new Asset { Uid = "a9" });
            Assert.Equal((1, "a9"), (detail.RowCount, (string)detail.DataGridSource.Rows[0]["Uid"]));
            Assert.Equal("asset", detail.WindowTitle);
        }
    }
}
