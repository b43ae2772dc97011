/*
 * Contract for turning a sequence of rows into Excel file bytes on a named sheet.
 */
using System.Collections.Generic;

namespace FileWriting.Excel
{
    public interface IExcelWriter
    {
        byte[] WriteToByteArray<T>(IEnumerable<T> rows, string sheetName);
    }
}
