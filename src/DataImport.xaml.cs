using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LorraRex
{
    /// <summary>
    /// Import a table from a CSV or Excel file.
    /// </summary>
    public partial class DataImport : Window
    {
        /// <summary>
        /// The non-empty lines of the chosen CSV file, or null.
        /// </summary>
        private string[] lines;

        /// <summary>
        /// The chosen Excel workbook, or null.
        /// </summary>
        private Excel.Workbook workbook;

        /// <summary>
        /// The table shown in the preview.
        /// </summary>
        private DataTable preview;

        public DataImport()
        {
            Icon = App.GetIcon();
            InitializeComponent();
        }

        /// <summary>
        /// The imported table, set when OK is clicked. Columns are of type double (DecimalOnly)
        /// or object holding a double or a string.
        /// </summary>
        public DataTable Data { get; private set; }

        /// <summary>
        /// If true, every column is of type double and rows with a cell that is no number are left out.
        /// </summary>
        public bool DecimalOnly { get; set; }

        /// <summary>
        /// Show the question check box.
        /// </summary>
        public bool AskQuestion
        {
            get { return cbQuestion.Visibility == Visibility.Visible; }
            set { cbQuestion.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// The text of the question check box.
        /// </summary>
        public string QuestionText
        {
            get { return cbQuestion.Content as string; }
            set { cbQuestion.Content = value; }
        }

        /// <summary>
        /// The state of the question check box.
        /// </summary>
        public bool QuestionValue
        {
            get { return cbQuestion.IsChecked == true; }
            set { cbQuestion.IsChecked = value; }
        }

        /// <summary>
        /// Choose a file, then list its delimiters (detected one selected) or worksheets.
        /// </summary>
        private void ButtonBrowse_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                CheckFileExists = true,
                Filter = "Data files|*.csv;*.xlsx|CSV files|*.csv|Excel files|*.xlsx",
                Title = "Select data to import"
            };
            if (dlg.ShowDialog(this) != true)
                return;

            tbFile.Text = dlg.FileName;
            lines = null;
            workbook = null;
            cbOption.ItemsSource = null;
            UpdatePreview();

            if (Path.GetExtension(dlg.FileName).ToLower() == ".csv")
            {
                lblOption.Text = "Delimiter:";
                try
                {
                    lines = File.ReadAllLines(dlg.FileName).Where(l => l.Length > 0).ToArray();
                }
                catch (IOException) { }

                if (lines != null)
                {
                    cbOption.ItemsSource = Delimiter.Delimiters;
                    cbOption.SelectedItem = Delimiter.DetectDelimiter(lines) ?? Delimiter.Delimiters[0];
                    return;
                }
            }
            else
            {
                lblOption.Text = "Worksheet:";
                workbook = new Excel.Workbook(dlg.FileName);
                if (workbook.Count > 0)
                {
                    cbOption.ItemsSource = workbook.Sheets.Select(s => s.Name).ToArray();
                    cbOption.SelectedIndex = 0;
                    return;
                }
            }
            MessageBox.Show("Could not open file " + dlg.FileName + "!", "Read error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void cbOption_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdatePreview();
        }

        private void cbColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            UpdatePreview();
        }

        /// <summary>
        /// Bind the cells by property descriptor, since header names such as "Time (s)" are no valid binding paths.
        /// </summary>
        private void gridPreview_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            ((DataGridBoundColumn)e.Column).Binding = new Binding { Path = new PropertyPath("(0)", e.PropertyDescriptor) };
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Data = preview;
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Read the cells of the chosen file with the chosen delimiter or worksheet and show them.
        /// </summary>
        private void UpdatePreview()
        {
            List<object[]> rows = new List<object[]>();
            if (lines != null && cbOption.SelectedItem is Delimiter delimiter)
            {
                foreach (string line in lines)
                    rows.Add(line.Split(delimiter.Character));
            }
            else if (workbook != null && cbOption.SelectedItem is string name)
            {
                Excel.Sheet sheet = workbook[name];
                Excel.Address min = sheet.Minimum();
                Excel.Address max = sheet.Maximum();
                for (int r = min.Row; r <= max.Row; r++)
                {
                    object[] row = new object[max.Column - min.Column + 1];
                    for (int c = min.Column; c <= max.Column; c++)
                        row[c - min.Column] = sheet[r, c];
                    rows.Add(row);
                }
            }

            preview = CreateTable(rows, cbColumnHeader.IsChecked == true);
            gridPreview.ItemsSource = preview.DefaultView;
            btnOk.IsEnabled = preview.Columns.Count > 0;
        }

        /// <summary>
        /// Build the table from the cells: a cell is a double where it parses, text elsewhere.
        /// </summary>
        /// <param name="rows">Cell values of each row.</param>
        /// <param name="header">True if the first row holds the column names.</param>
        /// <returns>The table.</returns>
        private DataTable CreateTable(List<object[]> rows, bool header)
        {
            DataTable table = new DataTable();
            int cols = rows.Count == 0 ? 0 : rows.Max(r => r.Length);
            for (int c = 0; c < cols; c++)
            {
                string name = (header && c < rows[0].Length) ? (rows[0][c]?.ToString() ?? "").Trim() : "";
                if (name.Length == 0)
                    name = "Column " + new Excel.Address(0, c).ToString().TrimEnd('1');
                table.Columns.Add(DataGridEx.UniqueColumnName(table, name), DecimalOnly ? typeof(double) : typeof(object));
            }

            for (int r = header ? 1 : 0; r < rows.Count; r++)
            {
                object[] values = new object[cols];
                bool numbers = true;
                for (int c = 0; c < cols; c++)
                {
                    object cell = (c < rows[r].Length) ? rows[r][c] : null;
                    string text = (cell?.ToString() ?? "").Trim();
                    double value;
                    if (cell is double)
                        values[c] = cell;
                    else if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                        values[c] = value;
                    else
                    {
                        values[c] = text;
                        numbers = false;
                    }
                }
                if (numbers || !DecimalOnly)
                    table.Rows.Add(values);
            }
            return table;
        }
    }
}
