/*
 * Builds an Excel workbook in memory with one named sheet filled from the given rows, and returns
 * the saved file as bytes.
 */
using ClosedXML.Excel;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FileWriting.Excel
{
    public class ClosedXmlExcelWriter : IExcelWriter
    {
        public byte[] WriteToByteArray<T>(IEnumerable<T> rows, string sheetName)
        {
            using var workbook = new XLWorkbook();
            var worksheet = workbook.Worksheets.Add(sheetName);

            // Rows are written starting at cell A1; passing false writes them as a plain cell
            // range rather than an Excel table object.
            worksheet.FirstCell().InsertTable(rows, false);

            using (var memoryStream = new MemoryStream())
            {
                workbook.SaveAs(memoryStream);
                return memoryStream.ToArray();
            }
        }
    }
}
