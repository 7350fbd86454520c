/*
 * A dialog for editing a grid of strings and emitting it as a @table@ text block. The constructor
 * seeds a 3×2 array and sizes the udRows/udCols controls from it. ud_ValueChanged resizes
 * _dataArray and rebuilds the DataTable bound to tableGrid, carrying over the cells both sizes
 * share. Code reads the edited grid back into _dataArray and formats it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using Microsoft.Win32;
using LorraRex;


namespace LorraRex
{
    /// <summary>
    /// Interaction logic for Table.xaml
    /// </summary>
    public partial class Table : Window, ICodeInsert
    {
        private string[,] _dataArray;
        /// <summary>
        /// True only while the constructor sets the up-down values, so ud_ValueChanged returns
        /// early if setting them raises it before the sizes match.
        /// </summary>
        private bool _dataInit;
        


        public Table()
        {
            Icon = App.GetIcon();
            InitializeComponent();
            _dataInit = true;
            _dataArray = new string[,] { { "A1", "A2" }, { "B1", "B2" }, { "C1", "C2" } };
            udRows.Value = _dataArray.GetLength(0);
            udCols.Value = _dataArray.GetLength(1);
            _dataInit = false;
            // Builds the first grid; ItemsSource is still null here, so the cells come from
            // _dataArray.
            ud_ValueChanged(null, null);
        }



        public string Code
        {
            get
            {
                var table = (DataView)tableGrid.ItemsSource;
                var sb = new StringBuilder();
                sb.AppendLine("@table@");
                // Each row becomes its cells joined by " & ", and every row but the last ends in "
                // \\"; for cells A1,A2/B1,B2 the body reads "A1 & A2 \\" then "B1 & B2".
                for (int r = 0; r < _dataArray.GetLength(0); r++)
                {
                    for (int c = 0; c < _dataArray.GetLength(1); c++)
                    {
                        // Also writes the edited cell back into _dataArray; a value that is not a
                        // string, such as DBNull, becomes null and appends nothing.
                        _dataArray[r, c] = table.Table.Rows[r].ItemArray[c] as string;
                        if (c > 0)
                            sb.Append(" & ");
                        sb.Append(_dataArray[r, c]);
                    }
                    if (r < _dataArray.GetLength(0) - 1)
                        sb.AppendLine(" \\\\");
                    else
                        sb.AppendLine();
                }
                sb.AppendLine("@;table@");
                return sb.ToString();
            }
        }



        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void ud_ValueChanged(object sender, EventArgs e)
        {
            if (_dataInit)
                return;
            var tmp = new string[udRows.Value, udCols.Value];
            var view = tableGrid.ItemsSource as DataView;
            // Copies only the overlap of old and new sizes: growing 3×2 to 4×2 keeps rows A–C and
            // leaves row 4 null, while shrinking to 2×2 drops row C.
            for (int r = 0; r < Math.Min(_dataArray.GetLength(0), tmp.GetLength(0)); r++)
            {
                for (int c = 0; c < Math.Min(_dataArray.GetLength(1), tmp.GetLength(1)); c++)
                    tmp[r, c] = view != null ? view.Table.Rows[r].ItemArray[c] as string : _dataArray[r, c];
            }
            _dataArray = tmp;
            int rows = _dataArray.GetLength(0);
            int cols = _dataArray.GetLength(1);
            var table = new DataTable();
            for (int c = 0; c < cols; ++c)
                table.Columns.Add(new DataColumn("Column " + (c + 1).ToString()));
            for (int r = 0; r < rows; ++r)
            {
                var row = table.NewRow();
                for (int c = 0; c < cols; ++c)
                    row[c] = _dataArray[r, c];
                table.Rows.Add(row);
            }
            tableGrid.ItemsSource = table.DefaultView;
        }

        public bool Dialog()
        {
            return ShowDialog().GetValueOrDefault() == true;
        }
    }
}
