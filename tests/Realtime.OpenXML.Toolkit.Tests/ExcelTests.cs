using System.IO;
using ClosedXML.Excel;
using Xunit;

namespace Realtime.OpenXML.Toolkit.Tests
{
    public class ExcelTests
    {
        [Fact]
        public void ReadAsDataTable_ReadsFirstSheetWithHeaderRow()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xlsx");
            using (var wb = new XLWorkbook())
            {
                var ws = wb.Worksheets.Add("Data");
                ws.Cell("A1").Value = "Name";
                ws.Cell("B1").Value = "Count";
                ws.Cell("A2").Value = "bolt";
                ws.Cell("B2").Value = 12;
                wb.SaveAs(file);
            }
            var table = OpenXMLTools.ReadAsDataTable(file);
            Assert.Equal("Name", table.Columns[0].ColumnName);
            Assert.Equal("Count", table.Columns[1].ColumnName);
            Assert.Equal(1, table.Rows.Count);
            Assert.Equal("bolt", table.Rows[0]["Name"]);
            Assert.Equal("12", table.Rows[0]["Count"]);
        }
    }
}
