// Stand-in for DocumentFormat.OpenXml.Extensions (PowerTools for Open XML), which NuGet does not serve here:
// only the WorksheetWriter members ExcelTools calls. A value is written into its cell, the row and the
// cell created in their order where missing; text goes through the shared string table.
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace DocumentFormat.OpenXml.Extensions
{
    public class WorksheetWriter
    {
        private readonly SpreadsheetDocument document;
        private readonly WorksheetPart worksheetPart;

        public WorksheetWriter(SpreadsheetDocument document, WorksheetPart worksheetPart)
        {
            this.document = document;
            this.worksheetPart = worksheetPart;
        }

        public void PasteNumber(string cellAddress, string value)
        {
            Cell cell = FindOrCreateCell(cellAddress);
            cell.DataType = null;
            cell.CellValue = new CellValue(value);
        }

        public void PasteText(string cellAddress, string value)
        {
            WorkbookPart workbookPart = document.WorkbookPart;
            SharedStringTablePart stringPart = workbookPart.SharedStringTablePart ?? workbookPart.AddNewPart<SharedStringTablePart>();
            if (stringPart.SharedStringTable == null)
                stringPart.SharedStringTable = new SharedStringTable();
            SharedStringTable table = stringPart.SharedStringTable;

            int index = table.Elements<SharedStringItem>().TakeWhile(item => item.InnerText != value).Count();
            if (index == table.Elements<SharedStringItem>().Count())
                table.AppendChild(new SharedStringItem(new Text(value)));

            Cell cell = FindOrCreateCell(cellAddress);
            cell.DataType = CellValues.SharedString;
            cell.CellValue = new CellValue(index.ToString());
        }

        private Cell FindOrCreateCell(string cellAddress)
        {
            Match address = Regex.Match(cellAddress.ToUpperInvariant(), @"^([A-Z]+)(\d+)$");
            string column = address.Groups[1].Value;
            uint rowIndex = uint.Parse(address.Groups[2].Value);
            string reference = column + rowIndex;

            SheetData sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();
            Row row = sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex.Value >= rowIndex);
            if (row == null || row.RowIndex.Value != rowIndex)
                row = sheetData.InsertBefore(new Row { RowIndex = rowIndex }, row);

            Cell cell = row.Elements<Cell>().FirstOrDefault(c => string.CompareOrdinal(ColumnOrder(c.CellReference.Value), ColumnOrder(reference)) >= 0);
            if (cell == null || cell.CellReference.Value != reference)
                cell = row.InsertBefore(new Cell { CellReference = reference }, cell);
            return cell;
        }

        // Column letters compare by length first, then by letter: B < Z < AA.
        private static string ColumnOrder(string reference)
        {
            string column = new string(reference.TakeWhile(char.IsLetter).ToArray());
            return column.Length.ToString("D3") + column;
        }
    }
}
