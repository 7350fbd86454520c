using System;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using DocumentFormat.OpenXml;

using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

using A = DocumentFormat.OpenXml.Drawing;
using Xdr = DocumentFormat.OpenXml.Drawing.Spreadsheet;
using Ap = DocumentFormat.OpenXml.ExtendedProperties;
using V = DocumentFormat.OpenXml.Vml;
using X14 = DocumentFormat.OpenXml.Office2010.Excel;
using S = DocumentFormat.OpenXml.Spreadsheet;

namespace LorraRex.Excel
{
  /// <summary>
  /// A class to read and write the data of an Excel sheet.
  /// </summary>
  public class Sheet
  {
    /// <summary>
    /// Excel spreadsheet document.
    /// </summary>
    private SpreadsheetDocument sdoc;
    /// <summary>
    /// Excel sheet.
    /// </summary>
    private S.Sheet ssheet;
    /// <summary>
    /// Excel worksheet.
    /// </summary>
    private S.Worksheet wsheet;
    /// <summary>
    /// The cells as nested collections. The key is the reference, the value is the cell content object.
    /// </summary>
    private Dictionary<string, object> cells = new Dictionary<string, object>();
                            
    /// <summary>
    /// The name to the current sheet.
    /// </summary>
    public string Name {get;private set;}


    /// <summary>
    /// Create a new Excel sheet object.
    /// </summary>
    /// <param name="doc">Spreadsheet document.</param>
    /// <param name="sheet">Sheet data.</param>
    internal Sheet(SpreadsheetDocument doc, S.Sheet sheet)
    {
      this.sdoc = doc;
      this.ssheet = sheet;

      this.Name = sheet.Name;

      // Get the sheet of the specified ID
      this.wsheet = ((WorksheetPart)doc.WorkbookPart.GetPartById(sheet.Id)).Worksheet;

      SharedStringTablePart sharedStringTablePart = null;

      CellFormats cellFormats = doc.WorkbookPart.WorkbookStylesPart?.Stylesheet.CellFormats;
      Fonts fonts = doc.WorkbookPart.WorkbookStylesPart?.Stylesheet.Fonts;

      SheetData sdata = wsheet.Elements<SheetData>().First();
      object o = null;
      foreach(Row row in sdata.Elements<Row>())
      {
        foreach(Cell cell in row.Elements<Cell>())
        {
          o = null;

          // Get the cell format object
          CellFormat cf = (cell.StyleIndex != null) ? (CellFormat)cellFormats.ElementAt((int)cell.StyleIndex.Value) : null;

          if (cell.DataType != null || !string.IsNullOrEmpty(cell.CellValue?.Text))
          {
            String str = null;
            switch(cell.DataType != null ? cell.DataType.Value : CellValues.Number)
            {
              case CellValues.SharedString:
                if (sharedStringTablePart == null)
                {
                  sharedStringTablePart = doc.WorkbookPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();
                }

                if (sharedStringTablePart != null)
                {
                  SharedStringItem si = sharedStringTablePart.SharedStringTable.Elements<SharedStringItem>().ElementAt(int.Parse(cell.InnerText));
                  if (si.Text != null)
                  {
                    str = new String { Text = si.Text.Text };
                  }
                  else if (si.FirstChild.GetType() == typeof(Run))
                  {
                    StringCollection strc = new StringCollection();
                    foreach(Run run in si.Elements<Run>())
                    {
                      String strr = new String { Text = run.Text.Text };
                      if (run.HasChildren)
                      {
                        RunProperties rp = run.GetFirstChild<RunProperties>();
                        if (rp != null)
                        {
                          for (int i = 0; i < rp.ChildElements.Count; i++)
                          {
                            if (rp.ChildElements[i].GetType() == typeof(Bold))
                            {
                              strr.Bold = true;
                            }
                            if(rp.ChildElements[i].GetType() == typeof(Italic))
                            {
                              strr.Italic = true;
                            }
                            if(rp.ChildElements[i].GetType() == typeof(Underline))
                            {
                              strr.Underline = true;                              
                            }
                          }
                        }
                      }
                      strc.Add(strr);
                    }
                    o = strc;
                  }
                  else if(si.InnerText != null)
                  {
                    str = new String { Text = si.InnerText };
                  }
                  else if(si.InnerXml != null)
                  {
                    str = new String { Text = si.InnerXml };
                  }
                  else
                  {
                    str = new String { Text = si.ToString() };
                  }
                }
                break;
              case CellValues.Boolean:
                if (cell.CellValue.Text == "0")
                {
                  o = false;
                }
                else
                {
                  o = true;
                }
                break;
              case CellValues.Number:
                o = double.Parse(cell.CellValue.Text, CultureInfo.InvariantCulture);
                break;
              case CellValues.InlineString:
                str = new String { Text = cell.InlineString.Text.Text };
                break;
              case CellValues.String:
                str = new String { Text = cell.CellValue.Text };
                break;
            }
            if(str != null && cf != null)
            {
              int fidx = int.Parse(cf.FontId.InnerText);
              if ((cf.ApplyFont != null) && (fidx >= 0))
              {
                Font f = fonts.Elements<Font>().ElementAt(fidx);
                if (f.Bold != null)
                {
                  str.Bold = true;
                }
                if(f.Italic != null)
                {
                  str.Italic = true;
                }
                if(f.Underline != null)
                {
                  str.Underline = true;
                }
              }
            }
            if (o != null && cf != null && o.GetType() == typeof(StringCollection))
            {
              int fidx = int.Parse(cf.FontId.InnerText);
              if ((cf.ApplyFont != null) && (fidx >= 0))
              {
                Font f = fonts.Elements<Font>().ElementAt(fidx);
                StringCollection strc = (StringCollection)o;
                for(int i = 0;i < strc.Count; i++)              
                {
                  if(f.Bold != null)
                  {
                    strc[i].Bold = true;                    
                  }
                  if(f.Italic != null)
                  {
                    strc[i].Italic = true;
                  }
                  if(f.Underline != null)
                  {
                    strc[i].Underline = true;
                  }
                }                
                o = strc;
              }
            }
            if (o == null && str != null)
            {
              o = str;
            }
          } // if (cell.DataType != null || !string.IsNullOrEmpty(cell.CellValue?.Text))
          cells[cell.CellReference.Value] = o;
        }
      }
    }

    /// <summary>
    /// Indexer to the Excel sheet.
    /// </summary>
    /// <param name="address">Cell address.</param>
    /// <returns>The cell value, if it is defined.</returns>
    public object this[Address address]
    {
      get
      {
        if (cells.ContainsKey(address.ToString()))
        {
          return cells[address.ToString()];
        }
        return null;
      }
    }

    /// <summary>
    /// Indexer to the Excel sheet.
    /// </summary>
    /// <param name="address">Cell address, for example "A1".</param>
    /// <returns>The cell value, if it is defined.</returns>
    public object this[string address]
    {
      get 
      {
        Address addr = new Address(address);
        if(cells.ContainsKey(addr.ToString()))
        {
          return cells[addr.ToString()];
        }
        return null;
      }
    }

    /// <summary>
    /// Indexer to the Excel sheet.
    /// </summary>
    /// <param name="row">Row number. First row is row number zero (0).</param>
    /// <param name="col">Col number. First col is col number zero (0).</param>
    /// <returns></returns>
    public object this[int row, int col]
    {
      get 
      {
        if(row < 0 || col < 0) { return null; }
        Address addr = new Address(row, col);
        if (cells.ContainsKey(addr.ToString()))
        {
          return cells[addr.ToString()];
        }
        return null;
      }
    }

    /// <summary>
    /// Get the address of the cell ranges minimum.
    /// </summary>
    /// <returns>Minimum address.</returns>
    public Address Minimum()
    {
      Address min = new Address(100000, 100000);
      foreach(string key in cells.Keys)
      {
        Address addr = new Address(key);
        if(addr.Row < min.Row) { min.Row = addr.Row; }
        if (addr.Column < min.Column) { min.Column = addr.Column; }
      }
      return min;
    }

    /// <summary>
    /// Get the address of the cell ranges maximum.
    /// </summary>
    /// <returns>Maximum address.</returns>
    public Address Maximum()
    {
      Address max = new Address(0, 0);
      foreach(string key in cells.Keys)
      {
        Address addr = new Address(key);
        if(addr.Row > max.Row)
        {
          max.Row = addr.Row;
        }
        if(addr.Column > max.Column)
        {
          max.Column = addr.Column;
        }
      }
      return max;
    }
  } // class Sheet

  /// <summary>
  /// A class to read Excel workbooks and sheets.
  /// </summary>
  public class Workbook : IEnumerable<Sheet>
  {
    /// <summary>
    /// All Excel sheets contained in this workbook.
    /// </summary>
    public Sheet[] Sheets { get; private set; } = new Sheet[0];

    /// <summary>
    /// Construct a new Excel workbook.
    /// </summary>
    /// <param name="filePath">Complete access path to the Excel file.</param>
    public Workbook(string filePath)
    {
      try
      {
        using (SpreadsheetDocument doc = SpreadsheetDocument.Open(filePath, false))
        {
          List<Sheet> sheets = new List<Sheet>();
          for (int i = 0; i < doc.WorkbookPart.Workbook.Sheets.ChildElements.Count; i++)
          {
            S.Sheet s = (S.Sheet)doc.WorkbookPart.Workbook.Sheets.ChildElements.GetItem(i);
            sheets.Add(new Sheet(doc, s));
          }
          this.Sheets = sheets.ToArray();
        }
      }
      catch
      {
        // do nothing
      }
    }

    /// <summary>
    /// The amount of sheets in the workbook.
    /// </summary>
    public int Count { get { return Sheets.Length; } }

    /// <summary>
    /// Get the sheet of the given sheet name.
    /// </summary>
    /// <param name="sheet">Sheet name.</param>
    /// <returns>The sheet with the given name, or null if no sheet can be found.</returns>
    public Sheet this[string sheet]
    {
      get
      {
        for(int i = 0;i < Sheets.Length;i++)
        {
          if(Sheets[i].Name == sheet)
          {
            return Sheets[i];
          }
        }
        return null;
      }
    }

    /// <summary>
    /// Get the sheet of the given sheet number, starting from zero (0).
    /// </summary>
    /// <param name="sheet">Sheet number.</param>
    /// <returns>The nth sheet of the Excel workbook or null if sheet is to large.</returns>
    public Sheet this[int sheet]
    {
      get 
      {
        if (sheet < 0 || sheet >= Sheets.Length) { return null; }
        return Sheets[sheet];
      }
    }

    /// <summary>
    /// Enumerate the sheets of the workbook.
    /// </summary>
    /// <returns>An enumerator of workbooks.</returns>
    public IEnumerator<Sheet> GetEnumerator() { return ((IEnumerable<Sheet>)Sheets).GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return Sheets.GetEnumerator(); }
  } // class Workbook
} // namespace LorraRex.Excel
