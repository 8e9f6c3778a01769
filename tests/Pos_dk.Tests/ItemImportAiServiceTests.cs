using System;
using System.IO;
using System.Reflection;
using ClosedXML.Excel;
using Pos_dk.Services.AI;
using Xunit;

namespace Pos_dk.Tests
{
    // The item import sends the first sheet of an XLSX file to the AI service as comma separated
    // text, one line per row, so each value must stay in its own column.
    public class ItemImportAiServiceTests
    {
        [Fact]
        public void ExcelToText_KeepsBlankCellsAndQuotesCommas()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            try
            {
                using (var workbook = new XLWorkbook())
                {
                    var sheet = workbook.AddWorksheet("Items");
                    sheet.Cell(1, 1).Value = "Name";
                    sheet.Cell(1, 2).Value = "Barcode";
                    sheet.Cell(1, 3).Value = "Price";
                    sheet.Cell(2, 1).Value = "Cup, large";
                    sheet.Cell(2, 3).Value = "12.50";
                    workbook.SaveAs(path);
                }

                foreach (Type service in new[] { typeof(ItemImportAiService), typeof(ItemImportChatGptAiService) })
                {
                    var excelToText = service.GetMethod("ExcelToText", BindingFlags.NonPublic | BindingFlags.Static);
                    Assert.Equal("Name,Barcode,Price\n\"Cup, large\",,12.50", (string)excelToText.Invoke(null, new object[] { path }));
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
