/*
 * These are xUnit tests of the spreadsheet helpers in OpenXMLTools, ExcelTools and TypeConverter.
 * Each test builds its workbooks with ClosedXML in a folder of its own, runs one helper, and reads
 * the result back with ClosedXML, the Open XML SDK or the helpers themselves. Workbook gives most
 * tests the same two-sheet file, DataSet gives a one-column table to export, and Cell reads one
 * cell's text from disk. Calls that may show a MessageBox run inside Helpers.AnswerBoxes, so a
 * test can check both the text of each box and what the chosen answer led to. Streams handed back
 * by IsFileValid are disposed by the test, so the file is free for the next step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;

namespace Realtime.OpenXML.Toolkit.Tests
{
    public class ExcelTests
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so every test writes into a fresh
        /// folder of its own.
        /// </summary>
        private readonly string folder = Helpers.TempFolder();

        /// <summary>A workbook with the sheet "Data": A1 text, B1 number, C1 struck text, and "Other".</summary>
        private string Workbook(string name = "book.xlsx")
        {
            string file = Path.Combine(folder, name);
            using (var wb = new XLWorkbook())
            {
                var ws = wb.Worksheets.Add("Data");
                ws.Cell("A1").Value = "bolt";
                ws.Cell("B1").Value = 12.5;
                ws.Cell("C1").Value = "gone";
                ws.Cell("C1").Style.Font.Strikethrough = true;
                // "Other" gets no cells at all, so tests use it as a sheet with no rows.
                wb.Worksheets.Add("Other");
                wb.SaveAs(file);
            }
            return file;
        }

        /// <summary>
        /// Builds one table named tableName with the single column "Part" and one row per value;
        /// with no values the table has no rows.
        /// </summary>
        private static DataSet DataSet(string tableName, params string[] values)
        {
            var table = new DataTable(tableName);
            table.Columns.Add("Part");
            foreach (string value in values)
                table.Rows.Add(value);
            var ds = new DataSet();
            ds.Tables.Add(table);
            return ds;
        }

        /// <summary>
        /// Opens the workbook again for each read, so it sees what is on disk at that moment; a
        /// cell that was never written reads as an empty string, which the check on "Other" relies
        /// on.
        /// </summary>
        private static string Cell(string file, string sheet, string address)
        {
            using (var wb = new XLWorkbook(file))
                return wb.Worksheet(sheet).Cell(address).GetString();
        }

        [Fact]
        public void IsFileValid_OpensAGoodWorkbookAndRefusesTheRest()
        {
            string file = Workbook();
            FileStream fs;
            string msg;

            // A good file gives true and an open stream, which the caller must dispose.
            Assert.True(OpenXMLTools.IsFileValid(file, false, out fs, out msg));
            Assert.True(fs.CanRead);
            fs.Dispose();

            // With false no box is shown, and the failing cases are told apart only by the start
            // of msg.
            Assert.False(OpenXMLTools.IsFileValid(string.Empty, false, out fs, out msg));
            Assert.StartsWith("File name is empty", msg);
            Assert.False(OpenXMLTools.IsFileValid(Path.Combine(folder, "none.xlsx"), false, out fs, out msg));
            Assert.StartsWith("File does not exist", msg);

            // Holding the file with FileShare.None makes every other open fail; that must be
            // reported as in use and must leave fs null.
            using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Assert.False(OpenXMLTools.IsFileValid(file, false, out fs, out msg));
                Assert.StartsWith("File is currently open", msg);
                Assert.Null(fs);
            }
        }

        [Fact]
        public void IsFileValid_AsksBeforeOpeningAFileInUse()
        {
            string file = Workbook();
            // A read-only file is reported with the same "currently open" text, and with true the
            // method asks in a box: No gives false and no stream, while Yes gives true and a
            // stream.
            File.SetAttributes(file, FileAttributes.ReadOnly);
            FileStream fs = null;
            string msg;
            // ok starts as true so that the false after the No answer can only come from the call;
            // fs starts as null because the compiler cannot see the lambda assign it.
            bool ok = true;

            var boxes = Helpers.AnswerBoxes(() => ok = OpenXMLTools.IsFileValid(file, true, out fs, out msg), DialogResult.No);
            Assert.StartsWith("File is currently open", boxes.Single());
            Assert.False(ok);
            Assert.Null(fs);

            Helpers.AnswerBoxes(() => ok = OpenXMLTools.IsFileValid(file, true, out fs, out msg), DialogResult.Yes);
            Assert.True(ok);
            fs.Dispose();
        }

        [Fact]
        public void ReadAsDataTable_ReadsFirstSheetWithHeaderRow()
        {
            string file = Path.Combine(folder, "table.xlsx");
            using (var wb = new XLWorkbook())
            {
                var ws = wb.Worksheets.Add("Data");
                ws.Cell("A1").Value = "Name";
                ws.Cell("B1").Value = "Count";
                ws.Cell("D1").Value = "Note";
                ws.Cell("A2").Value = "bolt";
                ws.Cell("B2").Value = 12;
                ws.Cell("A3").Value = "nut";
                ws.Cell("D3").Value = "zinc";
                ws.Cell("E3").Value = "spare";
                wb.SaveAs(file);
            }
            var table = OpenXMLTools.ReadAsDataTable(file);
            // C1 has no header, so its column is named Column1; column E has a value in row 3 but
            // no header, so it becomes Column2. Generated names are numbered in column order.
            Assert.Equal(new[] { "Name", "Count", "Column1", "Note", "Column2" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // Numbers come back as text ("12"), and cells that are absent come back as DBNull, not
            // as empty strings.
            Assert.Equal(new object[] { "bolt", "12", DBNull.Value, DBNull.Value, DBNull.Value }, table.Rows[0].ItemArray);
            Assert.Equal(new object[] { "nut", DBNull.Value, DBNull.Value, "zinc", "spare" }, table.Rows[1].ItemArray);
            Assert.Equal(2, table.Rows.Count);
        }

        [Fact]
        public void CreateDataTableMDI_KeepsRowsWithGoodKeysAndCountsTheRest()
        {
            string file = Path.Combine(folder, "mdi.xlsx");
            using (var wb = new XLWorkbook())
            {
                var ws = wb.Worksheets.Add("Parts");
                // The keys land in A2 to A7, with name0 to name5 in column B and i*10 in column C.
                object[] keys = { 10001, 10002, "", 123, "abcde", 10003 };
                for (int i = 0; i < keys.Length; i++)
                {
                    ws.Cell(i + 2, 1).Value = keys[i];
                    ws.Cell(i + 2, 2).Value = "name" + i;
                    ws.Cell(i + 2, 3).Value = i * 10;
                }
                // A3 holds 10002, the second key, which is struck out.
                ws.Cell("A3").Style.Font.Strikethrough = true;
                wb.SaveAs(file);
            }
            FileStream fs;
            string msg;
            Assert.True(OpenXMLTools.IsFileValid(file, false, out fs, out msg));
            int read = 0, struck = 0, blanks = 0, parameters = 0;
            DataTable table = null;
            // Disposes the stream that IsFileValid opened, after CreateDataTableMDI has read from
            // it.
            using (fs)
            {
                // The map pairs each output column with a sheet column letter; "-1" gives Note no
                // source column, so Note stays DBNull. The 2 and 7 equal the first and last rows
                // written above.
                var boxes = Helpers.AnswerBoxes(() => table = OpenXMLTools.CreateDataTableMDI(
                    new[,] { { "Name", "B" }, { "Qty", "C" }, { "Note", "-1" } },
                    default(Realtime.Common.Resources.Enums.ExcelDataOptionsFormType), fs, "Parts", 2, 7, "a", true,
                    out read, out struck, out blanks, out parameters, true));
                // The first box lists the output column names in map order.
                Assert.Equal("Name, Qty, Note", boxes.First());
            }

            Assert.Equal(new[] { "Name", "Qty", "Note" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // Only 10001 (name0) and 10003 (name5) give rows.
            Assert.Equal(new object[] { "name0", "0", DBNull.Value }, table.Rows[0].ItemArray);
            Assert.Equal(new object[] { "name5", "50", DBNull.Value }, table.Rows[1].ItemArray);
            Assert.Equal(2, table.Rows.Count);
            // Worked out: read is 6, one per key row; struck is 1, for 10002; blanks is 3, for "",
            // 123 and "abcde".
            Assert.Equal(new[] { 6, 1, 3, 4 }, new[] { read, struck, blanks, parameters });
        }

        [Fact]
        public void ExportDSToExcel_AddsASheetPerTableAndKeepsTheOldOnes()
        {
            string file = Workbook();
            // A sheet named after the table is added after the existing ones, with the column name
            // in row 1 and the values below it, and "Data" keeps its content.
            ExcelTools.ExportDSToExcel(DataSet("Parts", "nut"), file);

            Assert.Equal(new List<string> { "Data", "Other", "Parts" }, ExcelTools.GetWorksheets(file));
            Assert.Equal("Part", Cell(file, "Parts", "A1"));
            Assert.Equal("nut", Cell(file, "Parts", "A2"));
            Assert.Equal("bolt", Cell(file, "Data", "A1"));
        }

        [Fact]
        public void ExportDataSet_WritesOverTheSheetOrBelowIt()
        {
            string file = Path.Combine(folder, "raw.xlsx");
            using (var wb = new XLWorkbook())
            {
                wb.Worksheets.Add("Raw data").Cell("A1").Value = "old";
                wb.SaveAs(file);
            }
            var tools = new ExcelTools();

            // Without a sheet name, the data lands on "Raw data", the only sheet, and replaces
            // "old": ReadAsDataTable takes row 1 as the header and then sees only "nut".
            tools.ExportDataSet(DataSet("T", "nut"), file);
            Assert.Equal(new[] { "nut" }, OpenXMLTools.ReadAsDataTable(file).Rows.Cast<DataRow>().Select(r => r[0]));

            // "raw DATA" differs from the sheet's name only in case and still reaches the same
            // sheet; with true, "washer" is appended below "nut".
            tools.ExportDataSet(file, "raw DATA", DataSet("T", "washer"), true);
            Assert.Equal(new[] { "nut", "washer" }, OpenXMLTools.ReadAsDataTable(file).Rows.Cast<DataRow>().Select(r => r[0]));

            // With false, the sheet is written over, so only "pin" is left.
            tools.ExportDataSet(file, "Raw data", DataSet("T", "pin"), false);
            Assert.Equal(new[] { "pin" }, OpenXMLTools.ReadAsDataTable(file).Rows.Cast<DataRow>().Select(r => r[0]));
        }

        [Fact]
        public void InsertRow_AddsARowAfterTheLastOrRowOne()
        {
            string file = Workbook();
            using (var document = SpreadsheetDocument.Open(file, true))
            {
                // WorksheetParts need not come in sheet order, so the results are checked with
                // Contains rather than by position.
                var parts = document.WorkbookPart.WorksheetParts.ToList();
                foreach (var part in parts)
                    ExcelTools.InsertRow(part);
                var rows = parts.Select(p => p.Worksheet.GetFirstChild<SheetData>().Elements<Row>().Select(r => r.RowIndex.Value).ToArray()).ToList();
                // "Data" already had row 1, so row 2 is added after it; "Other" had no rows, so
                // row 1 is added.
                Assert.Contains(new uint[] { 1, 2 }, rows);
                Assert.Contains(new uint[] { 1 }, rows);
            }
        }

        [Fact]
        public void UpdateCell_WritesNumbersAndTextAndSetsRecalculation()
        {
            string file = Workbook();
            // None of the three calls may show a box, not even the one that names a sheet that
            // does not exist.
            var boxes = Helpers.AnswerBoxes(() =>
            {
                ExcelTools.UpdateCell(file, "Data", "B", 1, "42", true);
                ExcelTools.PutCellValue(file, "Data", "D", 3, "washer", false);
                // The missing sheet must also leave the others unchanged; Other A1 is checked
                // below.
                ExcelTools.UpdateCell(file, "Missing", "A", 1, "x", false);
            });
            Assert.Empty(boxes);

            bool struck;
            // "42" replaces the 12.5 in B1, and "washer" goes into D3, a row and column that did
            // not exist before.
            Assert.Equal("42", ExcelTools.GetCellValue(file, "Data", "B1", false, out struck));
            Assert.Equal("washer", ExcelTools.GetCellValue(file, "Data", "D3", false, out struck));
            Assert.Equal("bolt", Cell(file, "Data", "A1"));
            Assert.Equal("", Cell(file, "Other", "A1"));
            // FullCalculationOnLoad tells a spreadsheet application to recalculate every formula
            // when the file is opened, so values that depend on the changed cells are brought up
            // to date.
            using (var document = SpreadsheetDocument.Open(file, false))
                Assert.True(document.WorkbookPart.Workbook.CalculationProperties.FullCalculationOnLoad.Value);

            // The update must still work without a box on a workbook that has no calculation
            // properties at all.
            string bare = Workbook("bare.xlsx");
            using (var document = SpreadsheetDocument.Open(bare, true))
                document.WorkbookPart.Workbook.CalculationProperties.Remove();
            Assert.Empty(Helpers.AnswerBoxes(() => ExcelTools.UpdateCell(bare, "Data", "B", 1, "7", true)));
            Assert.Equal("7", Cell(bare, "Data", "B1"));
        }

        [Fact]
        public void UpdateSheet_UpdatesChartXlsxInTheCurrentFolder()
        {
            string current = Environment.CurrentDirectory;
            // UpdateSheet works on "Chart.xlsx" in the current directory, so the test switches to
            // its folder. The current directory is shared by the whole process, which is why it is
            // restored in finally.
            Environment.CurrentDirectory = folder;
            try
            {
                using (var wb = new XLWorkbook())
                {
                    wb.Worksheets.Add("Sheet1").Cell("B2").Value = 1;
                    wb.SaveAs("Chart.xlsx");
                }
                // Opening the workbook afterwards (Process.Start) fails under Mono: no shell to open a document.
                Record.Exception(() => Helpers.AnswerBoxes(() => new ExcelTools().UpdateSheet()));
                // Whatever the call threw, the values must already be written: B2, B3, C2 and C3
                // become 20, 80, 80 and 20, and the 1 in B2 is replaced.
                using (var wb = new XLWorkbook("Chart.xlsx"))
                    Assert.Equal(new[] { 20.0, 80.0, 80.0, 20.0 }, new[] { "B2", "B3", "C2", "C3" }.Select(a => wb.Worksheet("Sheet1").Cell(a).GetDouble()));
            }
            finally
            {
                Environment.CurrentDirectory = current;
            }
        }

        [Fact]
        public void IsWorksheetValidAndGetWorksheets_FromFileAndStream()
        {
            string file = Workbook();
            string msg;
            // A sheet name that does not exist gives false and a msg starting "Specified worksheet
            // does not exist".
            Assert.True(ExcelTools.IsWorksheetValid(file, "Other", out msg));
            Assert.False(ExcelTools.IsWorksheetValid(file, "Missing", out msg));
            Assert.StartsWith("Specified worksheet does not exist", msg);
            // The stream overloads only need a stream opened for reading.
            using (var fs = File.OpenRead(file))
                Assert.True(ExcelTools.IsWorksheetValid(fs, "Data", out msg));
            using (var fs = File.OpenRead(file))
                Assert.False(ExcelTools.IsWorksheetValid(fs, "Missing", out msg));
            Assert.StartsWith("Specified worksheet does not exist", msg);

            // Sheets are listed in workbook order by both the path overload and the stream
            // overload.
            Assert.Equal(new List<string> { "Data", "Other" }, ExcelTools.GetWorksheets(file));
            using (var fs = File.OpenRead(file))
                Assert.Equal(new List<string> { "Data", "Other" }, ExcelTools.GetWorksheets(fs));
        }

        [Fact]
        public void GetCellValue_ReadsTextNumbersAndStruckCells()
        {
            string file = Workbook();
            bool struck;
            // With true, a struck cell reads as empty and with false as its text; struck is set in
            // both cases.
            Assert.Equal("bolt", ExcelTools.GetCellValue(file, "Data", "A1", true, out struck));
            Assert.False(struck);
            Assert.Equal("12.5", ExcelTools.GetCellValue(file, "Data", "B1", true, out struck));
            // The number comes back as its text, "12.5".
            Assert.Equal("", ExcelTools.GetCellValue(file, "Data", "C1", true, out struck));
            Assert.True(struck);
            Assert.Equal("gone", ExcelTools.GetCellValue(file, "Data", "C1", false, out struck));
            Assert.True(struck);

            Assert.True(ExcelTools.IsCellStrikethrough(file, "Data", "C1"));
            FileStream free;
            string msg;
            // Opening the file exclusively after IsCellStrikethrough(file, ...) shows that the
            // path overload has released the file.
            Assert.True(OpenXMLTools.IsFileValid(file, false, out free, out msg));
            free.Dispose();
            using (var fs = File.OpenRead(file))
                Assert.False(ExcelTools.IsCellStrikethrough(fs, "Data", "A1"));

            using (var document = SpreadsheetDocument.Open(file, false))
            {
                // "Other" has no cells, so only the three cells of "Data" come back: the shared
                // string is resolved to its text and the number is returned as written.
                var cells = document.WorkbookPart.WorksheetParts.SelectMany(p => p.Worksheet.Descendants<DocumentFormat.OpenXml.Spreadsheet.Cell>());
                Assert.Equal(new[] { "bolt", "12.5", "gone" }, cells.Select(c => ExcelTools.GetCellValueNew(document, c)));
            }
        }

        [Fact]
        public void IncrementXLColumn_CarriesOverZ()
        {
            // Z carries into the next letter and the row number is kept: AZ9 becomes BA9.
            Assert.Equal("BA9", ExcelTools.IncrementXLColumn("AZ9"));
            // ZZ, the last two-letter name, grows to three letters.
            Assert.Equal("AAA", ExcelTools.IncrementXLColumnName("ZZ"));
            // Letters after the digits do not form a cell reference, so the result is null.
            Assert.Null(ExcelTools.IncrementXLColumn("A9B"));
        }

        [Fact]
        public void TryConvert_GivesNumberBoolDateOrText()
        {
            // Assert.Equal with an object result compares by Equals, so the type must match as
            // well: "12.5" must come back as a double, "42" as an int, and the 19-digit value,
            // which is too large for an int, as a long.
            Assert.Equal(12.5, TypeConverter.TryConvert("12.5"));
            Assert.Equal(42, TypeConverter.TryConvert("42"));
            Assert.Equal(1234567890123456789L, TypeConverter.TryConvert("1234567890123456789"));
            Assert.Equal(true, TypeConverter.TryConvert("true"));
            Assert.Equal(new DateTime(2026, 12, 10), TypeConverter.TryConvert("2026-12-10"));
            // Text that fits no other type comes back unchanged, and so does the empty string.
            Assert.Equal("bolt", TypeConverter.TryConvert("bolt"));
            Assert.Equal("", TypeConverter.TryConvert(""));
        }
    }
}
