/*
 * Reads and writes Excel workbooks with two libraries. ClosedXML converts CSV lines into a new
 * workbook and reads a cell's strikethrough style. The Open XML SDK adds or refills sheets from
 * DataTables, updates single cells, lists sheets and decodes cell text. Path-based methods open,
 * change and then save or close their own file, so calls share no state and need no order. The
 * other overloads work on a stream or on parts the caller has already opened. DataTable export
 * writes a header row of column names, then one row per DataRow, with every cell typed as String.
 */
using Realtime.Common.Toolkit;
using ClosedXML.Excel;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Extensions;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Text = DocumentFormat.OpenXml.Drawing.Text;

namespace Realtime.OpenXML.Toolkit
{
    // Excel相关函数
    public class ExcelTools
    {
        #region 快速csv数据写入到xls文件方法
        /// <summary>
        /// Reads the whole file as UTF-8 and splits each line at every delimiter. With ',' the line
        /// a,b,,c gives four fields: a, b, an empty string and c. An empty line gives a one-element
        /// array holding an empty string. The default delimiter is ';', so comma files must pass
        /// ',' as TESTCSV2XLSX does.
        /// </summary>
        private static IEnumerable<string[]> ReadCsv(string pstrFileNameFull, char delimiter = ';')
        {
            return File.ReadAllLines(pstrFileNameFull, Encoding.UTF8).Select(a => a.Split(delimiter));
        }

        /// <summary>
        /// Writes the lines into a new workbook with one sheet, one row per line and one cell per
        /// field, then saves it to excelFileName. It returns false and creates no file when the
        /// sequence is null or empty; otherwise it returns true after SaveAs. Lines of different
        /// lengths each fill only as many cells as they have fields.
        /// </summary>
        private static bool ConvertWithClosedXml(string excelFileName, string worksheetName, IEnumerable<string[]> csvLines)
        {
            if (csvLines == null || csvLines.Count() == 0)
            {
                return false;
            }

            Int32 rowIdx = 0;
            Int32 colIdx = 0;

            using (var wb = new XLWorkbook())
            {
                var ws = wb.Worksheets.Add(worksheetName);
                {
                    // ClosedXML row and column indexes start at 1. So the first field of the first
                    // line lands in A1, and the third field of the second line lands in C2.
                    rowIdx = 1;
                    foreach (var line in csvLines)
                    {
                        colIdx = 1;
                        foreach (var field in line)
                        {
                            // Each field goes through TypeConverter.TryConvert before it is
                            // stored, so the cell holds whatever that call returns rather than the
                            // raw string.
                            ws.Cell(rowIdx, colIdx).Value = TypeConverter.TryConvert(field); 
                            colIdx++;
                        }
                        rowIdx++;
                    }
                }
                wb.SaveAs(excelFileName);
            }
            return true;
        }

        /// <summary>
        /// Times the CSV-to-xlsx path from end to end. It reads a fixed comma-separated file
        /// relative to the working directory and writes ClosedXml.xlsx into a Results folder beside
        /// the executable. It then prints the elapsed time and waits for Enter.
        /// </summary>
        private static void TESTCSV2XLSX(string[] args)
        {
            string fileToConvert = "FL_insurance_sample.csv";
            // Creates the Results folder when it is absent; otherwise deletes every file already
            // in it, so each run leaves only the new workbook there.
            string resultPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Results");
            if (!Directory.Exists(resultPath))
                Directory.CreateDirectory(resultPath);
            else Directory.GetFiles(resultPath).ForEach(f => File.Delete(f));

            Stopwatch sw = new Stopwatch();

            Console.WriteLine("Converting with ClosedXml ...");

            // The stopwatch covers both reading and converting, because the split in ReadCsv runs
            // as ConvertWithClosedXml enumerates the lines.
            sw.Start();
            IEnumerable<string[]> csvLines = ReadCsv(fileToConvert, ',');
            ConvertWithClosedXml(Path.Combine(resultPath, "ClosedXml.xlsx"), "ClosedXml", csvLines);
            sw.Stop();

            Console.WriteLine("Time elapsed: {0}", sw.Elapsed);

            Console.WriteLine("Finished!");
            Console.ReadLine();
        }

        #endregion 快速csv数据写入到xls文件方法

        #region 导出DataSet到Excel文件
        /// <summary>
        /// Appends one new worksheet per DataTable to an existing workbook at destination, naming
        /// each sheet after its table. The file is copied into a MemoryStream and edited there. It
        /// is written back over the original only after the package is disposed. An empty DataSet
        /// adds no sheet, but the file is still rewritten.
        /// </summary>
        public static void ExportDSToExcel(DataSet ds, string destination)
        {
            byte[] byteArray = System.IO.File.ReadAllBytes(destination);
            // The bytes are written into an empty MemoryStream instead of wrapping the array. This
            // keeps the stream expandable, so the package can grow as sheets are added.
            using (var mem = new System.IO.MemoryStream())
            {
                mem.Write(byteArray, 0, byteArray.Length);
                // Opened for editing. Disposing this package at the end of the using block saves
                // the changes into mem, which is why WriteAllBytes comes after that block.
                using (var workbook = SpreadsheetDocument.Open(mem, true))
                {
                    uint sheetNumber = 1;
                    // Tables become sheets in DataSet order, one sheet per table, each appended
                    // after the sheets already present.
                    foreach (System.Data.DataTable dt in ds.Tables)
                    {
                        WorksheetPart newWorksheetPart = workbook.WorkbookPart.AddNewPart<WorksheetPart>();
                        SheetData sheetData = new SheetData();
                        newWorksheetPart.Worksheet = new Worksheet(sheetData);

                        Sheets sheets = workbook.WorkbookPart.Workbook.GetFirstChild<Sheets>();
                        string relationshipId = workbook.WorkbookPart.GetIdOfPart(newWorksheetPart);

                        // SheetId must be unique in the workbook, so each new sheet takes the
                        // current maximum plus one. With existing ids 1 and 3, the first table
                        // gets 4 and the next gets 5. sheetNumber keeps its starting value of 1
                        // only when the Sheets list is empty.
                        if (sheets.Elements<Sheet>().Count() > 0)
                        {
                            sheetNumber =
                                sheets.Elements<Sheet>()
                                    .Select(s => s.SheetId.Value)
                                    .Max() + 1;
                        }

                        // The sheet name is TableName exactly as it is; the code neither alters
                        // nor checks it.
                        Sheet sheet = new Sheet()
                        {
                            Id = relationshipId,
                            SheetId = sheetNumber,
                            Name = dt.TableName
                        };
                        // Appending the Sheet entry adds the new worksheet part to the workbook's
                        // list of tabs. Without it, the part would sit in the package with no tab
                        // pointing to it.
                        sheets.Append(sheet);

                        // The header follows the DataTable column order. The names are also kept
                        // in columns, so the data rows below read their fields in that same order.
                        Row headerRow = new Row();

                        List<String> columns = new List<string>();
                        foreach (System.Data.DataColumn column in dt.Columns)
                        {
                            columns.Add(column.ColumnName);

                            Cell cell = new Cell();
                            cell.DataType = CellValues.String;
                            cell.CellValue = new CellValue(column.ColumnName);
                            headerRow.AppendChild(cell);
                        }


                        // Rows and cells get no RowIndex or CellReference, so their place in the
                        // sheet comes only from their order inside SheetData.
                        sheetData.AppendChild(headerRow);

                        foreach (System.Data.DataRow dsrow in dt.Rows)
                        {
                            Row newRow = new Row();
                            foreach (String col in columns)
                            {
                                Cell cell = new Cell();
                                cell.DataType = CellValues.String;
                                // Every value is stored as text through ToString, so numbers and
                                // dates end up as strings in the cell. A DBNull value becomes an
                                // empty string.
                                cell.CellValue = new CellValue(dsrow[col].ToString());
                                newRow.AppendChild(cell);
                            }

                            sheetData.AppendChild(newRow);
                        }
                    }
                }	
                System.IO.File.WriteAllBytes(destination, mem.ToArray());
            }
        }

        #endregion 导出DataSet到Excel文件

        #region New
        /// <summary>
        /// Overwrites the sheet named Raw data, matched ignoring case, with the first DataTable of
        /// ds: a header row of column names, then one row per DataRow. The file is edited in place,
        /// and the changes are saved when the document is disposed. The sheet must exist and
        /// already hold a SheetData element for the replacement below to work.
        /// </summary>
        public void ExportDataSet(DataSet ds, string destination)
        {
            using (var workbook = SpreadsheetDocument.Open(destination, true))
            {
                // string.Compare with ignoreCase true means RAW DATA or raw data also match.
                Sheet sheet = workbook.WorkbookPart.Workbook.GetFirstChild<Sheets>().Elements<Sheet>().FirstOrDefault(s => string.Compare(s.Name, "Raw data", true) == 0);

                string relationshipId = sheet.Id;

                // The sheet's Id is a relationship id from the workbook part to the worksheet
                // part; that is how the worksheet XML is found.
                WorksheetPart worksheetPart = (WorksheetPart)workbook.WorkbookPart.GetPartById(relationshipId);

                var sheetData = new SheetData();

                var headerRow = new Row();

                var columns = new List<string>();
                // Only Tables[0] is written; any further tables in the DataSet are not read.
                var capTable = ds.Tables[0];
                foreach (DataColumn column in capTable.Columns)
                {
                    columns.Add(column.ColumnName);

                    var cell = new Cell();
                    cell.DataType = CellValues.String;
                    cell.CellValue = new CellValue(column.ColumnName); // header row
                    headerRow.AppendChild(cell);
                }

                sheetData.AppendChild(headerRow);

                foreach (DataRow dsrow in capTable.Rows)
                {
                    var newRow = new Row();
                    foreach (String col in columns)
                    {
                        var cell = new Cell();
                        cell.DataType = CellValues.String;
                        cell.CellValue = new CellValue(dsrow[col].ToString());
                        newRow.AppendChild(cell);
                    }

                    sheetData.AppendChild(newRow);
                }

                // Swapping in the whole SheetData drops every existing row of the sheet. The other
                // children of the Worksheet element stay as they were.
                worksheetPart.Worksheet.ReplaceChild(sheetData, worksheetPart.Worksheet.Elements<SheetData>().FirstOrDefault());
            }
        }

        /// <summary>
        /// Exports the data set into the worksheet specified by name.
        /// </summary>
        /// <param name="pstrFileName">An existing Excel file name.</param>
        /// <param name="pstrSheetName">An existing worksheet name to be used to write data</param>
        /// <param name="pDataSet">The data set whose first table is written.</param>
        /// <param name="pblnAppend">True if appending rows, false if writing over from row 1</param>
        public void ExportDataSet(string pstrFileName, string pstrSheetName, DataSet pDataSet, bool pblnAppend)
        {
            // Opened for editing and saved on dispose. The sheet name is matched ignoring case,
            // and the sheet is expected to exist.
            using (var document = SpreadsheetDocument.Open(pstrFileName, true))
            {
                Sheet sheet = document.WorkbookPart.Workbook.GetFirstChild<Sheets>().Elements<Sheet>().FirstOrDefault(s => string.Compare(s.Name, pstrSheetName, true) == 0);

                string relationshipId = sheet.Id;

                var worksheetPart = document.WorkbookPart.GetPartById(relationshipId) as WorksheetPart;

                SheetData sheetData = null;

                // In append mode the existing SheetData is edited in place, so new rows go after
                // the rows already there. Otherwise an empty SheetData is built and later swapped
                // in, which discards the old rows.
                if (pblnAppend)
                {
                    sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();
                }
                else
                {
                    sheetData = new SheetData();
                }

                var headerRow = new Row();

                var columns = new List<string>();
                var capTable = pDataSet.Tables[0];
                foreach (DataColumn column in capTable.Columns)
                {
                    columns.Add(column.ColumnName);

                    var cell = new Cell();
                    cell.DataType = CellValues.String;
                    cell.CellValue = new CellValue(column.ColumnName); // header row
                    headerRow.AppendChild(cell);
                }

                // The header goes only into an empty SheetData. That is always the case when
                // overwriting, but when appending only if the sheet had no rows, so repeated
                // appends add the header once. In append mode the existing first row is not
                // compared with the column names.
                if (!sheetData.HasChildren)
                    sheetData.AppendChild(headerRow);

                foreach (DataRow dsrow in capTable.Rows)
                {
                    var newRow = new Row();
                    foreach (String col in columns)
                    {
                        var cell = new Cell();
                        cell.DataType = CellValues.String;
                        cell.CellValue = new CellValue(dsrow[col].ToString());
                        newRow.AppendChild(cell);
                    }

                    // Appended rows get no RowIndex; their place in the sheet follows from their
                    // order after the existing rows.
                    sheetData.AppendChild(newRow);
                }

                // Only the overwrite path needs ReplaceChild. In append mode the rows were added
                // directly to the SheetData already in the worksheet.
                if (!pblnAppend)
                {
                    worksheetPart.Worksheet.ReplaceChild(sheetData, worksheetPart.Worksheet.Elements<SheetData>().FirstOrDefault());
                }
            }
        }
        #endregion New

        #region OpenXML作图
        #region 把want写入excel,拿来作图：
        /// <summary>
        /// Creates a workbook at the given path with one sheet named Sheet1 and fills it from the
        /// table: a header row of column names, then one string-typed row per DataRow. The parts
        /// are built in this order: the workbook part, the worksheet part with its SheetData, then
        /// the Sheets list. That list gets a Sheet entry pointing to the worksheet through its
        /// relationship id.
        /// </summary>
        private static void WriteExcelFile(string pstrFileNameFull, DataTable table)
        {
            //  Create a spreadsheet document by supplying the filepath.
            using (SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Create(pstrFileNameFull, SpreadsheetDocumentType.Workbook))
            {
                // Add a WorkbookPart to the document.
                WorkbookPart workbookPart = spreadsheetDocument.AddWorkbookPart();
                workbookPart.Workbook = new Workbook();

                // Add a WorksheetPart to the WorkbookPart.
                WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                SheetData sheetData = new SheetData();
                worksheetPart.Worksheet = new Worksheet(sheetData);

                // Add Sheets to the Workbook.
                Sheets sheets = workbookPart.Workbook.AppendChild<Sheets>(new Sheets());

                // Append a new worksheet and associate it with the workbook.
                Sheet sheet = new Sheet() { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = 1, Name = "Sheet1" };
                sheets.Append(sheet);

                var headerRow = new Row();

                var columns = new List<string>();
                foreach (DataColumn column in table.Columns)
                {
                    columns.Add(column.ColumnName);

                    var cell = new Cell();
                    cell.DataType = CellValues.String;
                    cell.CellValue = new CellValue(column.ColumnName); // header row
                    headerRow.AppendChild(cell);
                }

                sheetData.AppendChild(headerRow);

                foreach (DataRow dsrow in table.Rows)
                {
                    var newRow = new Row();
                    foreach (String col in columns)
                    {
                        var cell = new Cell();
                        cell.DataType = CellValues.String;
                        cell.CellValue = new CellValue(dsrow[col].ToString());
                        newRow.AppendChild(cell);
                    }

                    sheetData.AppendChild(newRow);
                }

                // Saving the Workbook element writes the workbook XML. Disposing the document at
                // the end of the using block then saves the package, including the worksheet.
                workbookPart.Workbook.Save();
            }
        }
        #endregion 把want写入excel,拿来作图：

        #region OpenXML操作Excel的公共函数
        #region 行编号函数（在行中插入行）
        /// <summary>
        /// Inserts a new row into a worksheet's SheetData, which actual embodies the row collection within that worksheet.
        /// </summary>
        /// <param name="pWorksheetPart"></param>
        public static void InsertRow(WorksheetPart pWorksheetPart)
        {
            // Uses the first SheetData of the worksheet, which must already be present. The new
            // row is added empty, with no cells.
            SheetData sheetData = pWorksheetPart.Worksheet.GetFirstChild<SheetData>();

            //  Is this the first row in the SheetData?
            Row lastRow = sheetData.Elements<Row>().LastOrDefault();
            // The new index is one more than that of the last row element: if the last row is row
            // 7, the new one is row 8. An empty sheet instead gets row 1 at position 0. The last
            // element is used rather than the highest index, so the rows must already be in
            // ascending order.
            if (lastRow != null)
            {
                //  Returns a new row based on the RowIndex.
                sheetData.InsertAfter(new Row() { RowIndex = lastRow.RowIndex + 1 }, lastRow);
            }
            else
            {
                //  Returns a new row based on the RowIndex.
                sheetData.InsertAt(new Row() { RowIndex = 1 }, 0);
            }
        }
        #endregion 行编号函数（在行中插入行）
        #endregion  OpenXML操作Excel的公共函数
        #endregion OpenXML作图

        #region 读取和更新excel单元格的方法，更新后的excel不会丢失样式
        /// <summary>
        ///　更新Excel单元格的值
        /// </summary>
        /// <param name="pstrXLSFileName">单个Excel文件名</param>
        /// <param name="pstrXLSWorksheetName">Excel的sheet名</param>
        /// <param name="columnName">对应的单元格列名</param>
        /// <param name="rowIndex">对应的单元格行号</param>        
        /// <param name="pstrCellValue">匹配后的对应字串</param>        
        /// <param name="pblnIsNumber">写入的值是一个整数</param>
        public static void PutCellValue(string pstrXLSFileName, string pstrXLSWorksheetName, string columnName, int rowIndex, string pstrCellValue, bool pblnIsNumber)
        {
            // Writes a debug trace and passes every argument unchanged to UpdateCell. Its
            // behaviour, error handling and recalculation flags are therefore those of UpdateCell.
            Debug.WriteLine("PutCellValue>>>>>>>>>>>>>>>>>>>");
            UpdateCell(pstrXLSFileName, pstrXLSWorksheetName, columnName, rowIndex, pstrCellValue, pblnIsNumber);
        }

        /// <summary>
        /// Writes the numbers 20 and 80 into B2:C3 of Sheet1 in Chart.xlsx, resolved against the
        /// current working directory, then passes the file name to Process.Start. Each UpdateCell
        /// call opens, edits and saves the file on its own, so the four writes mean four separate
        /// open-and-save cycles.
        /// </summary>
        public void UpdateSheet()
        {
            // 更新sheet1   
            //Set value at B2 as 20,B3 as 80  
            UpdateCell("Chart.xlsx", "Sheet1", "B", 2, "20", true);
            UpdateCell("Chart.xlsx", "Sheet1", "B", 3, "80", true);

            //Set value at C2 as 80,C3 as 20
            UpdateCell("Chart.xlsx", "Sheet1", "C", 2, "80", true);
            UpdateCell("Chart.xlsx", "Sheet1", "C", 3, "20", true);

            ProcessStartInfo processStartInfo = new ProcessStartInfo("Chart.xlsx");
            processStartInfo.WindowStyle = ProcessWindowStyle.Normal;
            Process.Start(processStartInfo);
        }


        /// <summary>
        /// 更新指定单元格的值
        /// </summary>
        /// <param name="fileName">Excel文件的全路径名</param>
        /// <param name="pstrXLSWorksheetName">工作表的名字</param>
        /// <param name="pstrColumnName">写入的列号</param>
        /// <param name="pintRowIndex">写入的行号</param>
        /// <param name="pstrValue">写入的值</param>
        /// <param name="pblnIsNumber">这个值是不是数字</param>
        public static void UpdateCell(string fileName, string pstrXLSWorksheetName, string pstrColumnName, int pintRowIndex, string pstrValue, bool pblnIsNumber)
        {
            // Open sits outside the try, so a missing or unopenable file throws to the caller
            // instead of reaching the message box.
            Debug.WriteLine("UpdateCell 1");
            using (SpreadsheetDocument document = SpreadsheetDocument.Open(fileName, true))
            {
                try
                {
                    // Get the worksheet by name.
                    WorksheetPart worksheetPart = GetWorksheetPartByName(document, pstrXLSWorksheetName);

                    // A sheet name without an exact match leaves every cell untouched. The
                    // recalculation flags below are still set and saved.
                    if (worksheetPart != null)
                    {
                        // Get the cell address.
                        string cellAddress = pstrColumnName + pintRowIndex.ToString();

                        // Get the worksheet writer.
                        WorksheetWriter worksheetWriter = new WorksheetWriter(document, worksheetPart);

                        // Paste number.
                        if (pblnIsNumber)
                        {
                            // pblnIsNumber alone chooses between the number and text writer calls;
                            // the value string itself is not inspected here.
                            worksheetWriter.PasteNumber(cellAddress, pstrValue);
                        }
                        else
                        {
                            worksheetWriter.PasteText(cellAddress, pstrValue);
                        }

                        // Save the worksheet.
                        worksheetPart.Worksheet.Save();
                    }

                    // 需要重新计算公式
                    if (document.WorkbookPart.Workbook.CalculationProperties == null)
                        document.WorkbookPart.Workbook.CalculationProperties = new CalculationProperties();
                    // These two flags make Excel run a full recalculation the next time it opens
                    // the file, so formulas that depend on the written cell show current results.
                    // CalculationProperties is created first when the workbook has none.
                    document.WorkbookPart.Workbook.CalculationProperties.ForceFullCalculation = true;
                    document.WorkbookPart.Workbook.CalculationProperties.FullCalculationOnLoad = true;

                    // Close the document.
                    document.Close();
                }
                catch (Exception ex)
                {
                    // Any failure inside the try, whether from the lookup, the write or the save,
                    // is shown in a message box and not rethrown. The method then returns
                    // normally.
                    System.Windows.Forms.MessageBox.Show(UtilityLibrary.ErrorMessage(ex, "UpdateCell", "lstrDWGFileName"), "Error");
                }
            }
        }

        /// <summary>
        /// Given a document name and a sheet name, gets the worksheet with the specified name.
        /// </summary>
        /// <param name="document"></param>
        /// <param name="sheetName"></param>
        /// <returns></returns>
        private static WorksheetPart GetWorksheetPartByName(SpreadsheetDocument document, string sheetName)
        {
            // Matches the sheet name exactly and with case, unlike the case-insensitive lookup in
            // ExportDataSet. Returns null when no sheet matches, and otherwise the part of the
            // first match. The as cast also yields null when the relationship points to a part
            // that is not a WorksheetPart, such as a chart sheet.
            IEnumerable<Sheet> sheets =
                document.WorkbookPart.Workbook.GetFirstChild<Sheets>().
                Elements<Sheet>().Where(s => s.Name == sheetName);

            if (sheets.Count() == 0)
                return null;

            string relationshipId = sheets.First().Id.Value;
            WorksheetPart worksheetPart =
               document.WorkbookPart.GetPartById(relationshipId) as WorksheetPart;

            return worksheetPart;
        }

        /// <summary>
        ///  Gets the specified cell.
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="columnName"></param>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        private static Cell GetCell(Worksheet worksheet, string columnName, int rowIndex)
        {
            // Finds the row first through GetRow and returns null when that row is absent. It then
            // picks the cell whose reference equals column plus row, ignoring case: column b and
            // row 3 match a cell referenced B3.
            Row row = GetRow(worksheet, rowIndex);

            if (row == null)
                return null;

            return row.Elements<Cell>().Where(c => string.Compare(c.CellReference.Value, columnName + rowIndex, true) == 0).FirstOrDefault();
        }

        /// <summary>
        /// Gets the specified row.
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        private static Row GetRow(Worksheet worksheet, int rowIndex)
        {
            // Returns the first row in the first SheetData whose RowIndex equals rowIndex, or
            // null. Each call scans the rows from the start.
            return worksheet.GetFirstChild<SheetData>().
              Elements<Row>().Where(r => r.RowIndex == rowIndex).FirstOrDefault();
        }
        #endregion
        #region 更改后的函数

        /// <summary>
        ///  判断某个excel中的工作表是否存在
        /// </summary>
        /// <param name="fileName">excelPath路径</param>
        /// <param name="pstrWorksheetName">worksheet name</param>
        /// <returns>true/false</returns>
        public static bool IsWorksheetValid(string fileName, string pstrWorksheetName, out string pstrMsg)
        {
            // Returns true only when a sheet with exactly this name exists. Any exception, such as
            // a missing file or a file that is not a valid package, is swallowed and yields false
            // with an empty message. So false with a non-empty message means the file opened but
            // has no such sheet.
            bool blnOK = false;
            string lstrMsg = string.Empty;

            try
            {
                // Read access combined with FileShare.ReadWrite lets this open a file that another
                // process already holds open for writing, as long as that process allows reading.
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // Opened read-only, so the workbook is not modified here.
                    using (SpreadsheetDocument document = SpreadsheetDocument.Open(fs, false))
                    {
                        if (document.WorkbookPart.Workbook.Descendants<Sheet>().Where(s => s.Name == pstrWorksheetName).Count() > 0)
                        {
                            blnOK = true;
                        }
                        else
                        {
                            lstrMsg = "Specified worksheet does not exist:" + Environment.NewLine + pstrWorksheetName;
                        }

                        // Close the document.
                        document.Close();
                    }
                }
            }
            catch
            { }

            pstrMsg = lstrMsg;

            return blnOK;
        }

        /// <summary>
        /// Runs the same check on a stream the caller supplies. Errors again give false with an
        /// empty message.
        /// </summary>
        public static bool IsWorksheetValid(System.IO.FileStream fs, string pstrWorksheetName, out string pstrMsg)
        {
            bool blnOK = false;
            string lstrMsg = string.Empty;

            try
            {
                using (SpreadsheetDocument document = SpreadsheetDocument.Open(fs, false))
                {
                    if (document.WorkbookPart.Workbook.Descendants<Sheet>().Where(s => s.Name == pstrWorksheetName).Count() > 0)
                    {
                        blnOK = true;
                    }
                    else
                    {
                        lstrMsg = "Specified worksheet does not exist:" + Environment.NewLine + pstrWorksheetName;
                    }

                    // Close the document.
                    document.Close();
                }
            }
            catch
            { }

            pstrMsg = lstrMsg;

            return blnOK;
        }
        /// <summary>
        /// 判断Excel文件中的sheet名列表
        /// </summary>
        /// <param name="pstrFileName">excel文件</param>
        /// <returns></returns>
        public static List<string> GetWorksheets(string pstrFileName)
        {
            // Collects sheet names in the order they appear in the workbook's Sheets list. On any
            // error it returns the names gathered so far, which is an empty list when opening the
            // file itself fails.
            List<string> sheetNames = new List<string>();

            try
            {
                using (FileStream fs = new FileStream(pstrFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (SpreadsheetDocument document = SpreadsheetDocument.Open(fs, false))
                    {
                        var sheets = document.WorkbookPart.Workbook.Descendants<Sheet>();

                        if (sheets.Count() > 0)
                        {
                            foreach (Sheet sheet in sheets)
                            {
                                sheetNames.Add(sheet.Name);
                            }
                        }

                        // Close the document.
                        document.Close();
                    }
                }
            }
            catch
            { }

            return sheetNames;
        }

        /// <summary>
        /// 判断Excel文件中的sheet名列表
        /// </summary>
        /// <param name="fs">excel文件</param>
        /// <returns></returns>
        public static List<string> GetWorksheets(System.IO.FileStream fs)
        {
            // Unlike the path overload, this one shows the exception text in a message box before
            // returning the names gathered so far.
            List<string> sheetNames = new List<string>();

            try
            {
                using (SpreadsheetDocument document = SpreadsheetDocument.Open(fs, false))
                {
                    var sheets = document.WorkbookPart.Workbook.Descendants<Sheet>();

                    if (sheets.Count() > 0)
                    {
                        foreach (Sheet sheet in sheets)
                        {
                            sheetNames.Add(sheet.Name);
                        }
                    }

                    // Close the document.
                    document.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return sheetNames;
        }

        /// <summary>
        /// For a shared-string cell, the stored value is a zero-based index into the shared string
        /// table, so a value of 3 returns the fourth entry's text. Any other type returns the raw
        /// CellValue text. The cell must have a CellValue, and a shared-string cell also needs the
        /// workbook's SharedStringTablePart.
        /// </summary>
        public static string GetCellValueNew(SpreadsheetDocument document, Cell cell)
        {
            SharedStringTablePart stringTablePart = document.WorkbookPart.SharedStringTablePart;
            string value = cell.CellValue.InnerXml;

            if (cell.DataType != null && cell.DataType.Value == CellValues.SharedString)
            {
                // The entry's InnerText joins the text of all its runs, so rich-text entries come
                // back as plain text.
                return stringTablePart.SharedStringTable.ChildElements[Int32.Parse(value)].InnerText;
            }
            else
            {
                return value;
            }
        }
        #endregion

        #region Excel列名相关函数
        /// <summary>
        /// Splits an address into its run of uppercase letters and its run of digits, and returns
        /// it with the column moved one to the right: AZ10 gives BA10. Exactly two matches are
        /// required. So lowercase a1 (only 1 matches) and Sheet1!A1 (four matches) both return
        /// null, while $A$1 gives B1 with the dollar signs dropped.
        /// </summary>
        public static string IncrementXLColumn(string Address)
        {

            MatchCollection mcColumns = Regex.Matches(Address, @"([A-Z]+)|(\d+)");

            if (mcColumns.Count != 2)
            {
                return null;
            }
            else
            {
                return IncrementXLColumnName(mcColumns[0].Value) + mcColumns[1].Value;
            }
        }

        /// <summary>
        /// Steps a column name like a base-26 counter of uppercase letters. The last letter moves
        /// up by one, and a trailing Z rolls over to A with a carry into the rest. AZ becomes BA,
        /// and ZZ becomes AAA by way of Z to AA. The empty string gives A, which ends the
        /// recursion.
        /// </summary>
        public static string IncrementXLColumnName(string pstrColumnName)
        {
            if (pstrColumnName == "")
                return "A";

            string lstrRoot;
            char lchrCountPart;

            lstrRoot = pstrColumnName.Substring(0, pstrColumnName.Length - 1);
            lchrCountPart = pstrColumnName[pstrColumnName.Length - 1];

            if (lchrCountPart == 'Z')
                return IncrementXLColumnName(lstrRoot) + "A";
            else
                return lstrRoot + (char)(lchrCountPart + 1);
        }
        #endregion
        #region //获取cell的值

        /// <summary>
        /// Tell me whether the cell has Strikethrough
        /// Function:用于获取单元格的值
        /// 如果有删除线返回""
        /// </summary>
        /// <param name="pstrFileName">Excel文件路径</param>
        /// <param name="pstrSheetName">工作表面名称</param>
        /// <param name="pstrCellAddress">单元格名称</param>
        /// <returns></returns>
        public static string GetCellValue(string pstrFileName, string pstrSheetName, string pstrCellAddress, bool pblnIgnoreStrikethrough, out bool pblnStrikethrough)
        {
            // Returns the display text of one cell, reading the same stream twice: ClosedXML first
            // for the strikethrough flag, then the Open XML SDK for the value. When the cell is
            // struck through and pblnIgnoreStrikethrough is true, it returns an empty string at
            // once. In both return paths the out flag reports whether the cell is struck through.
            string retValue = string.Empty;
            bool blnStrikethrough = false;

            using (FileStream fs = new FileStream(pstrFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (XLWorkbook workbook = new XLWorkbook(fs))
            // 当文件被其他程序占用时，需添加FileShare.ReadWrite参数
            {
                var worksheet = workbook.Worksheet(pstrSheetName);
                blnStrikethrough = worksheet.Cell(pstrCellAddress).Style.Font.Strikethrough;

                if (blnStrikethrough)
                {
                    if (pblnIgnoreStrikethrough)
                    {
                        pblnStrikethrough = blnStrikethrough;
                        return retValue;
                    }
                }

                using (SpreadsheetDocument spreadSheetDocument = SpreadsheetDocument.Open(fs, false))
                {
                    WorkbookPart workBookPart = spreadSheetDocument.WorkbookPart;

                    // The sheet name must match exactly; when nothing matches, an
                    // ArgumentException carrying the name is thrown.
                    Sheet sheet = workBookPart.Workbook.Descendants<Sheet>().Where(s => s.Name == pstrSheetName).FirstOrDefault();

                    if (sheet == null)
                    {
                        throw new ArgumentException(pstrSheetName);
                    }

                    // Scans every cell of the worksheet for an exact, case-sensitive reference
                    // match. A missing cell leaves the result empty.
                    Cell cell = (workBookPart.GetPartById(sheet.Id) as WorksheetPart).Worksheet.Descendants<Cell>().Where(c => c.CellReference == pstrCellAddress).FirstOrDefault();

                    if (cell != null)
                    {
                        retValue = cell.InnerText;

                        // For a formula cell, InnerText joins the formula text and the cached
                        // value, so the formula's length is cut from the front. For example,
                        // formula SUM(A1:A2) with cached value 5 gives SUM(A1:A2)5, which becomes
                        // 5. When nothing follows the formula, the result is empty.
                        if (cell.CellFormula != null)
                        {
                            string lstrFormula = cell.CellFormula.Text;

                            if (lstrFormula.Length < retValue.Length)
                            {
                                retValue = retValue.Substring(lstrFormula.Length);
                            }
                            else
                            {
                                retValue = string.Empty;
                            }
                        }

                        //多了一种方法
                        if (cell.DataType != null)
                        {
                            SharedStringTablePart stringTable;
                            // Cells with no DataType, and types other than SharedString and
                            // Boolean such as numbers, inline strings or formula strings, keep the
                            // text worked out above.
                            switch (cell.DataType.Value)
                            {
                                case CellValues.SharedString:
                                    stringTable = workBookPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();
                                    if (stringTable != null)
                                    {
                                        // The remaining text is parsed as a zero-based index into
                                        // the shared string table, so 2 returns the third entry's
                                        // text. When the cell also has a formula, and the shared
                                        // text is longer than the formula, that many leading
                                        // characters are removed from it.
                                        retValue = stringTable.SharedStringTable.ElementAt(int.Parse(retValue)).InnerText;
                                        if (cell.CellFormula != null)
                                        {
                                            string lstrFormula = cell.CellFormula.Text;
                                            if (lstrFormula.Length < retValue.Length)
                                            {
                                                retValue = retValue.Substring(lstrFormula.Length);
                                            }
                                        }
                                    }
                                    break;
                                case CellValues.Boolean:
                                    if (retValue != null)
                                    {
                                        // Boolean cells store 0 or 1. The stored text 0 becomes
                                        // FALSE, and any other stored text becomes TRUE.
                                        if (retValue == "0")
                                        {
                                            retValue = "FALSE";
                                        }
                                        else
                                        {
                                            retValue = "TRUE";
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }
            }

            pblnStrikethrough = blnStrikethrough;
            return retValue;
        }

        /// <summary>
        /// 更快速的获取单元格
        /// 根据单元格地址获取对应的值，不验证idstrong会增加效率
        /// </summary>
        /// <param name="wbPart"></param>
        /// <param name="wsPart"></param>
        /// <param name="pstrCellAddress">单元格地址，如A1/H1等</param>
        /// <returns></returns>
        public static string GetCellValueFaster(WorkbookPart wbPart, WorksheetPart wsPart, string pstrCellAddress)
        {
            // Uses the same decoding as GetCellValue, but on parts the caller has already opened,
            // with no strikethrough check and no sheet lookup. The result is trimmed of
            // surrounding whitespace. Because nothing is opened or closed here, a caller can open
            // a package once and read many cells; each call still scans all cells of the
            // worksheet.
            string retValue = string.Empty;

            Cell cell = wsPart.Worksheet.Descendants<Cell>().Where(c => c.CellReference == pstrCellAddress).FirstOrDefault();

            if (cell != null)
            {
                retValue = cell.InnerText;

                if (cell.CellFormula != null)
                {
                    string lstrFormula = cell.CellFormula.Text;

                    if (lstrFormula.Length < retValue.Length)
                    {
                        retValue = retValue.Substring(lstrFormula.Length);
                    }
                    else
                    {
                        retValue = string.Empty;
                    }
                }

                //多了一种方法
                if (cell.DataType != null)
                {
                    SharedStringTablePart stringTable;
                    switch (cell.DataType.Value)
                    {
                        case CellValues.SharedString:
                            // The shared string part comes from the workbook part passed in, so
                            // wbPart and wsPart must belong to the same package.
                            stringTable = wbPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();
                            if (stringTable != null)
                            {
                                retValue = stringTable.SharedStringTable.ElementAt(int.Parse(retValue)).InnerText;
                                if (cell.CellFormula != null)
                                {
                                    string lstrFormula = cell.CellFormula.Text;
                                    if (lstrFormula.Length < retValue.Length)
                                    {
                                        retValue = retValue.Substring(lstrFormula.Length);
                                    }
                                }
                            }
                            break;
                        case CellValues.Boolean:
                            if (retValue != null)
                            {
                                if (retValue == "0")
                                {
                                    retValue = "FALSE";
                                }
                                else
                                {
                                    retValue = "TRUE";
                                }
                            }
                            break;
                    }
                }
            }

            // Trim runs on every result, shared strings included, so leading or trailing spaces
            // stored in the cell are lost; GetCellValue keeps them.
            retValue = retValue.Trim();
            return retValue;
        }
        #endregion

        #region 获取有关单元格的方法：
        /// <summary>
        /// 获取Excel某个单元格中的删除线情况
        /// </summary>
        /// <param name="pstrFileName">Excel文件绝对路径</param>
        /// <param name="pstrSheetName">sheet名称</param>
        /// <param name="pstrCellAddress">单元格地址，如A1/H1等</param>
        /// <returns></returns>
        public static bool IsCellStrikethrough(string pstrFileName, string pstrSheetName, string pstrCellAddress)
        {
            // Reports only the cell's font strikethrough style as ClosedXML resolves it. The file
            // is opened read-only with FileShare.ReadWrite, so this works while another program
            // has the file open for writing.
            bool blnStrikethrough = false;

            // 当文件被其他程序占用时，需添加FileShare.ReadWrite参数
            using (FileStream fs = new FileStream(pstrFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (XLWorkbook workbook = new XLWorkbook(fs))
            {
                var worksheet = workbook.Worksheet(pstrSheetName);
                blnStrikethrough = worksheet.Cell(pstrCellAddress).Style.Font.Strikethrough;
            }

            return blnStrikethrough;
        }

        /// <summary>
        /// 获取Excel某个单元格中的删除线情况
        /// </summary>
        /// <param name="fs">Excel文件流</param>
        /// <param name="pstrSheetName">sheet名称</param>
        /// <param name="pstrCellAddress">单元格地址，如A1/H1等</param>
        /// <returns></returns>
        public static bool IsCellStrikethrough(FileStream fs, string pstrSheetName, string pstrCellAddress)
        {
            // Runs the same check on a stream the caller opened. The stream must be readable and
            // hold a complete workbook, because ClosedXML loads the whole workbook from it to read
            // this one flag.
            using (XLWorkbook workbook = new XLWorkbook(fs))
            {
                var worksheet = workbook.Worksheet(pstrSheetName);

                return worksheet.Cell(pstrCellAddress).Style.Font.Strikethrough;
            }
        }
        #endregion 获取有关单元格的方法：
    }
}
