/*
 * Reads Excel workbooks into DataTables for a Windows Forms caller. IsFileValid checks a path and
 * opens a read stream, which CreateDataTableMDI then takes. CreateDataTableMDI reads that stream
 * two ways: through ClosedXML for font style, and through the Open XML SDK via
 * GetWorkBookSheetPart for cell text. It then keeps only the rows whose key cell passes its
 * checks. ReadAsDataTable works alone from a file name and turns the first sheet into a table
 * whose column names come from its first row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using ClosedXML.Excel;
using System.Windows.Forms;
using DocumentFormat.OpenXml.Packaging;
using Realtime.Common.Toolkit;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Linq;
using System.Globalization;
using Realtime.Common.Resources;

namespace Realtime.OpenXML.Toolkit
{
    public class OpenXMLTools
    {


        /// <summary>
        /// The checks run in order and the first failing one sets pstrMsg: empty name, missing
        /// file, no full-control rights on the folder, then file open or read-only. When the file
        /// is open and pblnIgnoreIfInUse is true, the user is asked instead; answering No returns
        /// false with an empty message. On true, pFs is an open stream the caller must close; on
        /// false it is null.
        /// </summary>
        public static bool IsFileValid(
            string pstrFileName,
            bool pblnIgnoreIfInUse,
            out FileStream pFs,
            out string pstrMsg)
        {
            FileStream lFs = null;
            bool lblnOpen = false;
            bool lblnReturn = false;

            pstrMsg = string.Empty;

            if (pstrFileName == string.Empty)
            {
                pstrMsg = "File name is empty: ";

            }
            else if (!File.Exists(pstrFileName))
            {
                pstrMsg = "File does not exist: " + Environment.NewLine + pstrFileName;
            }
            else if (!FileTools.UserHasDirectoryAccessRights(Path.GetDirectoryName(pstrFileName), System.Security.AccessControl.FileSystemRights.FullControl))
            {
                pstrMsg = "You do not have Read-Write access to this file/folder: " + Environment.NewLine + pstrFileName;
            }
            else if (FileTools.IsFileOpenOrReadOnly(pstrFileName))
            {
                if (pblnIgnoreIfInUse)
                {
                    if (MessageBox.Show("File is currently open: " + Environment.NewLine + pstrFileName + Environment.NewLine + "Do you wish to proceed?", "Error", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        lblnOpen = true;
                    }
                }
                else
                {
                    pstrMsg = "File is currently open: " + Environment.NewLine + pstrFileName + Environment.NewLine + "Close file and try again";
                }
            }
            else
            {
                lblnOpen = true;
            }
            if (lblnOpen)
            {
                lblnReturn = true;
                // FileShare.ReadWrite lets this handle coexist with others that read or write the
                // file, which the proceed-while-open path needs.
                lFs = new FileStream(pstrFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
            pFs = lFs;
            return lblnReturn;
        }


        /// <summary>
        /// Reads the first sheet listed in the workbook's Sheets element. The sheet needs at least
        /// one row, because ElementAt(0) reads the header row.
        /// </summary>
        public static DataTable ReadAsDataTable(string pstrFileName)
        {
            DataTable ldt = new DataTable();

            //==========    begin       ==========
            using (SpreadsheetDocument lazDoc = SpreadsheetDocument.Open(pstrFileName, false))
            {

                WorkbookPart lazWorkbookPart = lazDoc.WorkbookPart;
                string lstrRelationshipId = lazWorkbookPart.Workbook.GetFirstChild<Sheets>().Elements<Sheet>().First().Id.Value;
                IEnumerable<Row> lazRows = ((WorksheetPart)lazDoc.WorkbookPart.GetPartById(lstrRelationshipId)).Worksheet.GetFirstChild<SheetData>().Descendants<Row>();

                //==========    headers       ==========
                foreach (Cell cell in lazRows.ElementAt<Row>(0))
                {
                    // Header cells can skip columns. With A1 and C1, A1 gives index 0 and adds one
                    // column. C1 gives 3 - 1 = 2, so one unnamed column is added before C1's,
                    // keeping each name at its letter's position.
                    while (cell.CellReference != null && ldt.Columns.Count < XLHelper.GetColumnNumberFromAddress(cell.CellReference) - 1)
                        ldt.Columns.Add();
                    // The column name is the cell's value: two headers with the same text make Add
                    // throw, and an empty header gets a default name.
                    ldt.Columns.Add(ExcelTools.GetCellValueNew(lazDoc, cell));
                }

                //==========    rows       ==========
                foreach (Row lazRow in lazRows)
                {
                    DataRow dtRow = ldt.NewRow();
                    for (int i = 0; i < lazRow.Descendants<Cell>().Count(); i++)
                    {
                        Cell lazCell = lazRow.Descendants<Cell>().ElementAt(i);
                        // Without a reference, the cell's position in the row is its column. With
                        // one, D5 gives 4 - 1 = 3, a zero-based table index.
                        int lintColumn = lazCell.CellReference == null ? i : XLHelper.GetColumnNumberFromAddress(lazCell.CellReference) - 1;
                        // Data rows wider than the header get extra unnamed columns so the index
                        // is valid.
                        while (ldt.Columns.Count <= lintColumn)
                            ldt.Columns.Add();
                        dtRow[lintColumn] = ExcelTools.GetCellValueNew(lazDoc, lazCell);
                    }
                    ldt.Rows.Add(dtRow);
                }
            }
            // Drops the header row, so the table's first row is the sheet's second row.
            ldt.Rows.RemoveAt(0);
            return ldt;
        }


        /// <summary>
        /// Matches the sheet by exact name. When no sheet has that name, it returns false with a
        /// message and a null wsPart; wbPart is set either way.
        /// </summary>
        public static bool GetWorkBookSheetPart(
                FileStream fs,
                string pstrWorksheetName,
                out WorkbookPart wbPart,
                out WorksheetPart wsPart,
                out string pstrMsg)
        {
            pstrMsg = string.Empty;
            bool lblnReturn = true;

            // Left open: the caller reads the parts handed out after the return; the caller's stream holds the file
            SpreadsheetDocument lsldDoc = SpreadsheetDocument.Open(fs, false);
            {
                wbPart = lsldDoc.WorkbookPart;


                DocumentFormat.OpenXml.Spreadsheet.Sheet lazSheet = wbPart.Workbook.Descendants<DocumentFormat.OpenXml.Spreadsheet.Sheet>().Where(s => s.Name == pstrWorksheetName).FirstOrDefault();

                if (lazSheet == null)
                {
                    pstrMsg = "Specified worksheet does not exist:" + Environment.NewLine + pstrWorksheetName;
                    lblnReturn = false;
                }

                //==========    get   reference to worksheet part      ==========
                wsPart = lazSheet == null ? null : wbPart.GetPartById(lazSheet.Id) as WorksheetPart;
            }
            return lblnReturn;
        }


        /// <summary>
        /// parrParameterColumn holds one entry per output column: [i,0] is the column name, and
        /// [i,1] is the Excel column letters to read, or "-1" to leave that column empty. For each
        /// sheet row in the range, the cell in the key column decides whether a row is added. The
        /// counts come back through the out parameters.
        /// </summary>
        public static DataTable CreateDataTableMDI(
            string[,] parrParameterColumn,
            Enums.ExcelDataOptionsFormType pnumFormType,
            FileStream pFs,
            string pstrXLSWorksheetName,
            int pintExcelRowFirst,
            int pintExcelRowLast,
            string pstrXLSColumnPriKey,
            bool pblnIgnoreStrikethrough,
            out int pintTotalRowsRead,
            out int pintTotalStrikethroughsIgnored,
            out int pintTotalBlanksIgnored,
            out int pintTotalParametersRead,
            bool pblnDisplayDebugMessages)

        {

            string lstrParameterValue = string.Empty;

            int lintTotalRowsRead = 0;
            int lintTotalStrikethroughsIgnored = 0;
            int lintTotalBlanksIgnored = 0;
            int lintTotalParametersRead = 0;

            pintTotalRowsRead = lintTotalRowsRead;
            pintTotalStrikethroughsIgnored = lintTotalStrikethroughsIgnored;
            pintTotalBlanksIgnored = lintTotalBlanksIgnored;
            pintTotalParametersRead = lintTotalParametersRead;

            DataTable ldtGrid = new DataTable();

            //==========    create datatable columns       ==========
            for (int i = 0; i < parrParameterColumn.Length / 2; i++)
            {
                string lstrColumnName = parrParameterColumn[i, 0];
                ldtGrid.Columns.Add(lstrColumnName);
            }
            // In debug mode, shows the created column names joined by ", ".
            if (pblnDisplayDebugMessages)
            {
                string lstrResult = string.Empty;
                foreach (DataColumn dcThis in ldtGrid.Columns)
                {
                    if (lstrResult == string.Empty)
                    {
                        lstrResult = dcThis.ColumnName;
                    }
                    else
                    {
                        lstrResult += ", " + dcThis.ColumnName;
                    }
                }
                MessageBox.Show(lstrResult);
            }

            //==========    open workbook        ==========  
            using (XLWorkbook lazXLSWorkbook = new XLWorkbook(pFs))
            {
                IXLWorksheet lazXLSWorksheet = lazXLSWorkbook.Worksheet(pstrXLSWorksheetName);
                DocumentFormat.OpenXml.Packaging.WorkbookPart lazWorkbookPart = null;
                DocumentFormat.OpenXml.Packaging.WorksheetPart lazWorkSheet = null;
                string lstrMsg = string.Empty;
                // The Open XML parts supply cell text by address below; the ClosedXML sheet is
                // used only for the strikethrough check.
                GetWorkBookSheetPart(pFs, pstrXLSWorksheetName, out lazWorkbookPart, out lazWorkSheet, out lstrMsg);

                //==========    read rows/cells        ==========  
                for (int intExcelRow = pintExcelRowFirst; intExcelRow <= pintExcelRowLast; intExcelRow++)
                {
                    string lstrExcelRow = intExcelRow.ToString();
                    // Only the key column letters are upper-cased; letters taken from
                    // parrParameterColumn are used as given.
                    string lstrXLSColumnPriKey = pstrXLSColumnPriKey.ToUpper();
                    string lstrCellAddress = lstrXLSColumnPriKey + lstrExcelRow;
                    string lstrCellValue = ExcelTools.GetCellValueFaster(lazWorkbookPart, lazWorkSheet, lstrCellAddress);

                    if (pblnDisplayDebugMessages)
                    {
                        MessageBox.Show("lstrCellAddress: " + lstrCellAddress + ", lstrCellValue: " + lstrCellValue, "Error");
                    }

                    bool lblnIncludeRow = true;

                    // A row is kept only if its key is exactly five characters, numeric as an
                    // integer, and not struck through. Empty, wrong-length and non-numeric keys
                    // all count as blanks, so "1234" is a blank. Strikethrough is checked only
                    // after the other tests pass, so a struck-through blank counts as a blank.
                    if (lstrCellValue == string.Empty)
                    {
                        lintTotalBlanksIgnored += 1;
                        lblnIncludeRow = false;
                    }
                    else if (lstrCellValue.Length != 5)
                    {
                        lintTotalBlanksIgnored += 1;
                        lblnIncludeRow = false;
                    }
                    else if (!StringTools.IsNumeric(lstrCellValue, NumberStyles.Integer))
                    {
                        lintTotalBlanksIgnored += 1;
                        lblnIncludeRow = false;
                    }
                    else if (lazXLSWorksheet.Cell(lstrCellAddress).Style.Font.Strikethrough)
                    {
                        lintTotalStrikethroughsIgnored += 1;
                        lblnIncludeRow = false;
                    }
                    if (lblnIncludeRow)
                    {
                        DataRow ldrNew = ldtGrid.NewRow();
                        for (int intParameterRow = 0; intParameterRow < parrParameterColumn.Length / 2; intParameterRow++)
                        {
                            string lstrParameterName = parrParameterColumn[intParameterRow, 0];
                            string lstrColName = parrParameterColumn[intParameterRow, 1];
                            // A column mapped to "-1" gets no value, so that field stays DBNull,
                            // and it does not count toward pintTotalParametersRead.
                            if (lstrColName != "-1")
                            {
                                // The column letters plus the row number form the address; "C" and
                                // row 7 give "C7".
                                string lstrExcelCell = lstrColName + intExcelRow.ToString();

                                lstrParameterValue = ExcelTools.GetCellValueFaster(lazWorkbookPart, lazWorkSheet, lstrExcelCell);
                                if (pblnDisplayDebugMessages)
                                {
                                    MessageBox.Show("lstrCellAddress: " + lstrExcelCell + ", lstrCellValue: " + lstrParameterValue, "Error");
                                }

                                // intParameterRow is also the table column index, since columns
                                // were added in the same order above.
                                ldrNew[intParameterRow] = lstrParameterValue;
                                if (pblnDisplayDebugMessages)
                                {
                                    MessageBox.Show("lstrParameterName: " + lstrParameterName + ", lstrCellAddress: " + lstrExcelCell + ", lstrCellValue: " + lstrParameterValue, "Error");
                                }
                                lintTotalParametersRead += 1;
                            }
                        }
                        ldtGrid.Rows.Add(ldrNew);
                    }
                    // Counts every row in the range, whether kept or skipped.
                    lintTotalRowsRead += 1;
                }
            }
            pintTotalRowsRead = lintTotalRowsRead;
            pintTotalStrikethroughsIgnored = lintTotalStrikethroughsIgnored;
            pintTotalBlanksIgnored = lintTotalBlanksIgnored;
            pintTotalParametersRead = lintTotalParametersRead;
            return ldtGrid;

        }

    }
}
