/*
 * Sets up a bare dependency factory with Unity and the EPPlus Excel writer, writes two records to
 * a sheet, and reads the bytes back with ClosedXML. The checks are that the header row holds the
 * property names and that each record takes one row, with nothing after the last.
 */
using System.IO;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.Libs.DependencyInjection.Unity;
using ClosedXML.Excel;
using FileWriting.Excel;
using Xunit;

namespace EnterpriseApplications.Tests
{
    public class ExcelWriterTests
    {
        /// <summary>
        /// OnInitialize adds nothing, so only the two extensions chained in the test register
        /// services.
        /// </summary>
        private sealed class Factory : DependencyFactoryBase<Factory>
        {
            protected override void OnInitialize() { }
        }

        /// <summary>
        /// Name and Count are expected as the headers of columns 1 and 2, in that order.
        /// </summary>
        private record Row(string Name, int Count);

        [Fact]
        public void WritesHeaderAndRows()
        {
            var writer = Factory.Instance.UseDependencyInjectionUnity().UseEPPlusExcelWriter().Resolve<IExcelWriter>();

            var bytes = writer.WriteToByteArray(new[] { new Row("a", 1), new Row("b", 2) }, "Rows");

            var sheet = new XLWorkbook(new MemoryStream(bytes)).Worksheet("Rows");
            Assert.Equal("Name", sheet.Cell(1, 1).GetString());
            Assert.Equal("Count", sheet.Cell(1, 2).GetString());
            // Row 1 is the header, so the second record, ("b", 2), is on row 3. An empty row 4
            // shows that no extra row was written.
            Assert.Equal("b", sheet.Cell(3, 1).GetString());
            Assert.Equal(2, sheet.Cell(3, 2).GetValue<int>());
            Assert.True(sheet.Cell(4, 1).IsEmpty());
        }
    }
}
