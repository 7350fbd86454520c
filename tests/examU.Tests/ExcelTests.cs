/*
 * Tests an Excel reader by writing a small .xlsx with the Open XML SDK and reading it back through
 * Excel.Workbook. WriteWorkbook builds a stylesheet, a shared string table and two sheets through
 * AddSheet. The tests then check sheet lookup by name and position, typed cell values, rich text
 * runs, the used range, conversion between cell references and zero-based row and column numbers,
 * and that a broken or absent file yields an empty workbook. xUnit creates a new instance for each
 * test, so each test gets its own temporary folder, which Dispose removes.
 */
using System;
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;

namespace LorraRex.Tests
{
    public class ExcelTests : IDisposable
    {
        /// <summary>
        /// The Guid gives each instance a folder of its own, so tests never share or overwrite each
        /// other's files.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "examU-" + Guid.NewGuid().ToString("N"));

        public ExcelTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // Recursive delete also removes every file a test wrote, such as test.xlsx and
            // broken.xlsx.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The CellValue holds the index into the shared string table, not the text. Style 0 is the
        /// plain format and style 1 is the bold one built in WriteWorkbook.
        /// </summary>
        private static Cell Shared(string reference, int index, uint style = 0)
        {
            return new Cell { CellReference = reference, DataType = CellValues.SharedString, CellValue = new CellValue(index.ToString()), StyleIndex = style };
        }

        private static Cell Value(string reference, CellValues type, string value)
        {
            return new Cell { CellReference = reference, DataType = type, CellValue = new CellValue(value) };
        }

        /// <summary>
        /// The formula text is always the same, so only the cached value and the data type are
        /// checked. A null type leaves DataType unset, the way a numeric result is stored, and D4
        /// passes an empty value to stand for a result that was never calculated.
        /// </summary>
        private static Cell Formula(string reference, CellValues? type, string value)
        {
            var cell = new Cell(new CellFormula("SUM(A1:B1)"), new CellValue(value)) { CellReference = reference };
            if (type != null)
                cell.DataType = type.Value;
            return cell;
        }

        /// <summary>
        /// Sheet "Data": A1 bold (by cell style) "Question", B1 rich text "bold " + "italic",
        /// A2 2.5 (a number as Excel writes it, with no type), B2 TRUE, C3 FALSE, formulas with their values
        /// A4 3.75, B4 "ab", C4 FALSE and D4 (never calculated). Sheet "Other": AA10 "x".
        /// </summary>
        private string WriteWorkbook()
        {
            string file = Path.Combine(dir, "test.xlsx");
            using (SpreadsheetDocument doc = SpreadsheetDocument.Create(file, SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart wbp = doc.AddWorkbookPart();
                wbp.Workbook = new Workbook(new Sheets());
                // CellFormat 1 points at font 1, which is bold, and sets ApplyFont, so a cell with
                // StyleIndex 1 must read as bold.
                wbp.AddNewPart<WorkbookStylesPart>().Stylesheet = new Stylesheet(
                    new Fonts(new Font(), new Font(new Bold())),
                    new CellFormats(new CellFormat { FontId = 0 }, new CellFormat { FontId = 1, ApplyFont = true }));
                // Item 1 has two runs. Preserve keeps the trailing space of "bold ", so joining
                // the runs gives "bold italic".
                wbp.AddNewPart<SharedStringTablePart>().SharedStringTable = new SharedStringTable(
                    new SharedStringItem(new Text("Question")),
                    new SharedStringItem(
                        new Run(new RunProperties(new Bold()), new Text("bold ") { Space = SpaceProcessingModeValues.Preserve }),
                        new Run(new RunProperties(new Italic()), new Text("italic"))));

                AddSheet(wbp, 1, "Data",
                    new Row(Shared("A1", 0, 1), Shared("B1", 1)) { RowIndex = 1 },
                    new Row(new Cell { CellReference = "A2", CellValue = new CellValue("2.5") }, Value("B2", CellValues.Boolean, "1")) { RowIndex = 2 },
                    new Row(Value("C3", CellValues.Boolean, "0")) { RowIndex = 3 },
                    new Row(Formula("A4", null, "3.75"), Formula("B4", CellValues.String, "ab"), Formula("C4", CellValues.Boolean, "0"), Formula("D4", null, "")) { RowIndex = 4 });
                AddSheet(wbp, 2, "Other", new Row(Value("AA10", CellValues.String, "x")) { RowIndex = 10 });
            }
            return file;
        }

        private static void AddSheet(WorkbookPart wbp, uint id, string name, params Row[] rows)
        {
            WorksheetPart wsp = wbp.AddNewPart<WorksheetPart>();
            wsp.Worksheet = new Worksheet(new SheetData(rows));
            // The sheet entry links to its part by relationship id, and the order of the Append
            // calls fixes the positions wb[0] and wb[1].
            wbp.Workbook.Sheets.Append(new Sheet { Id = wbp.GetIdOfPart(wsp), SheetId = id, Name = name });
        }

        [Fact]
        public void Workbook_ReadsSheetsAndCells()
        {
            var wb = new Excel.Workbook(WriteWorkbook());

            Assert.Equal(2, wb.Count);
            // Lookup by name and by position returns the same object. An unknown name or an index
            // past the end gives null instead of throwing.
            Assert.Same(wb["Data"], wb[0]);
            Assert.Equal("Other", wb[1].Name);
            Assert.Null(wb["Missing"]);
            Assert.Null(wb[2]);

            var ws = wb["Data"];
            var header = Assert.IsType<Excel.String>(ws["A1"]);
            Assert.Equal("Question", header.ToString());
            Assert.True(header.Bold);
            Assert.False(header.Italic);

            var rich = Assert.IsType<Excel.StringCollection>(ws["B1"]);
            Assert.Equal("bold italic", rich.ToString());
            Assert.Equal(2, rich.Count);
            Assert.True(rich[0].Bold && !rich[0].Italic);
            Assert.True(rich[1].Italic && !rich[1].Bold);

            // The indexer is zero-based as row, then column: [1, 0] is row 2, column A, which is
            // A2.
            Assert.Equal(2.5, ws[1, 0]);
            Assert.Equal(true, ws[new Excel.Address("B2")]);
            Assert.Equal(false, ws["C3"]);
            Assert.Equal(3.75, ws["A4"]);
            Assert.Equal("ab", ws["B4"].ToString());
            Assert.Equal(false, ws["C4"]);
            // An empty cached formula value reads as null, the same as E5, which has no cell at
            // all.
            Assert.Null(ws["D4"]);
            Assert.Null(ws["E5"]);
            // The used range spans the written cells from A1 to D4, and D4 counts even though its
            // value is empty.
            Assert.Equal("A1", ws.Minimum().ToString());
            Assert.Equal("D4", ws.Maximum().ToString());
            // AA10 is row index 9 and column index 26, because A to Z take 0 to 25.
            Assert.Equal("x", wb[1][9, 26].ToString());
        }

        /// <summary>
        /// AZ works out as 26 for the first letter A plus 25 for Z, which gives column 51.
        /// </summary>
        [Theory]
        [InlineData("B3", 2, 1)]
        [InlineData("AA10", 9, 26)]
        [InlineData("AZ2", 1, 51)]
        public void Address_ConvertsBothWays(string reference, int row, int column)
        {
            var address = new Excel.Address(reference);

            Assert.Equal((row, column), (address.Row, address.Column));
            Assert.Equal(reference, new Excel.Address(row, column).ToString());
        }

        [Fact]
        public void Workbook_UnreadableFileHasNoSheets()
        {
            string file = Path.Combine(dir, "broken.xlsx");
            // The text is not a zip package, so opening it fails. The reader must not throw for
            // this file or for the missing one, and must report no sheets.
            File.WriteAllText(file, "no spreadsheet");

            Assert.Empty(new Excel.Workbook(file).Sheets);
            Assert.Equal(0, new Excel.Workbook(Path.Combine(dir, "missing.xlsx")).Count);
        }
    }
}
