/*
 * Turns a CSV file or an Excel worksheet of true/false questions into tagged question code through
 * a wizard, and exposes the result in Code. The constructor chooses the mode from the file
 * extension and fills cbOption with delimiters or sheet names. Entering Page1 builds the column
 * choices and guesses the mapping from header names. Entering LastPage reads every row into the
 * shared data list for preview, and Finish serializes that list. The csv, delimiter, excelFile and
 * data fields carry state between these steps, so Page1 has to run before LastPage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using LorraRex.Excel;

namespace LorraRex
{
    /// <summary>
    /// Import true/false questions...
    /// </summary>
    public partial class InputTrueFalseImport : Window, ICodeInsert
    {
        #region Properties

        /// <summary>
        /// Generated question code...
        /// </summary>
        public string Code
        {
            // Stays null until Wizard_Finish_Click builds it, so callers should read it only after
            // Dialog returned true.
            get;
            private set;
        }

        #endregion

        #region Constructor

        public InputTrueFalseImport(FileInfo fileInfo)
        {
            file = fileInfo;

            InitializeComponent();

            tbFile.Text = fileInfo.FullName;

            bool valid = false;

            // The extension comparison ignores case, and every extension other than .csv is opened
            // as an Excel workbook.
            if (fileInfo.Extension.ToLower() == ".csv")
            {
                csv = true;

                lblFileType.Text = "CSV file";
                lblOption.Text = "Delimiter:";

                List<string> list = new List<string>();

                for (int i = 0; i < Delimiter.Delimiters.Length; i++)
                    list.Add(Delimiter.Delimiters[i].ToString());

                cbOption.ItemsSource = list.ToArray();
                // DetectDelimiter reads the whole file and falls back to the first delimiter
                // (index 0) when none is recognised.
                cbOption.SelectedIndex = DetectDelimiter();

                valid = list.Count > 0;
            }
            else
            {
                csv = false;

                lblFileType.Text = "Excel file";
                lblOption.Text = "Worksheet:";

                List<string> list = new List<string>();

                excelFile = new Excel.Workbook(fileInfo.FullName);

                foreach (Excel.Sheet ws in excelFile.Sheets)
                    list.Add(ws.Name);

                cbOption.ItemsSource = list.ToArray();
                cbOption.SelectedIndex = 0;

                valid = list.Count > 0;
            }

            // WPF accepts DialogResult only once the window is shown with ShowDialog, so an empty
            // option list is reported and the window closed from the Loaded handler rather than
            // from the constructor.
            Loaded += (sender, e) =>
            {
                if (!valid)
                {
                    MessageBox.Show("Could not open file " + fileInfo.FullName + "!", "Read error", MessageBoxButton.OK, MessageBoxImage.Error);

                    DialogResult = false;

                    Close();
                }
            };
        }

        #endregion

        #region Predefines

        /// <summary>
        /// Lowercased header texts are compared for exact equality against these lists; for
        /// example, a header "Lösung" becomes "lösung" and is picked as the solution column.
        /// </summary>
        string[] answerTitles = new string[] { "answer", "solution", "antwort", "loesung", "lösung", "wahr/falsch", "true/false", "w/f", "t/f" };
        string[] germanTitles = new string[] { "frage", "aufgabe", "aufgabentext", "deutsch", "german", "d", "g", "de" };
        string[] englishTitles = new string[] { "question", "task", "description", "english", "englisch", "e", "en" };

        #endregion

        #region True/false names

        /// <summary>
        /// Solution cells are lowercased but not trimmed before lookup, so "T" and "1" count as
        /// true, while " true" with a leading space matches neither list and its row is skipped.
        /// </summary>
        string[] trueNames = new string[] { "wahr", "true", "richtig", "korrect", "correct", "w", "t", "1" };
        string[] falseNames = new string[] { "falsch", "false", "unwahr", "inkorrekt", "incorrect", "f", "0" };

        #endregion

        /// <summary>
        /// Class to hold...
        /// </summary>
        public class TrueFalseModel
        {
            #region Properties

            public bool Solution { get; set; }
            public string German { get; set; }
            public string English { get; set; }

            #endregion
        }

        #region Data model

        /// <summary>
        /// Replaced by a fresh list each time LastPage is entered; Wizard_Finish_Click serializes
        /// whatever the last preview produced.
        /// </summary>
        List<TrueFalseModel> data = new List<TrueFalseModel>();

        #endregion

        #region Fields...

        FileInfo file;
        bool csv;
        /// <summary>
        /// Set in prepare_page1 from the chosen delimiter text and used by prepare_lastPage to
        /// split CSV rows.
        /// </summary>
        Delimiter delimiter;

        Excel.Workbook excelFile;

        #endregion

        #region Detect csv delimiter...

        /// <summary>
        /// Detect csv delimiter, return index
        /// </summary>
        /// <returns>Index</returns>
        int DetectDelimiter()
        {
            // This local shadows the delimiter field, so detection leaves the field untouched. The
            // result is matched with == against each entry of Delimiter.Delimiters to get a combo
            // box index.
            Delimiter delimiter = Delimiter.DetectDelimiter(File.ReadAllLines(file.FullName));

            if (delimiter != null)
            {
                for (int i = 0; i < Delimiter.Delimiters.Length; i++)
                    if (Delimiter.Delimiters[i] == delimiter)
                        return i;
            }

            return 0;
        }

        #endregion

        #region Event handlers...

        /// <summary>
        /// Column selection changed - check mandatory data
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbCol_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Next is disabled first, so every early return below leaves it disabled.
            Page1.CanSelectNextPage = false;

            // These guards cover the handler running before all three combo boxes exist.
            if (cbColTrueFalse == null)
                return;

            if (cbColEnglish == null)
                return;

            if (cbColGerman == null)
                return;

            // if English and German are both unset - return
            if ((cbColEnglish.SelectedIndex == 0) && (cbColGerman.SelectedIndex == 0))
                return;

            // if Solution is unset - return
            if (cbColTrueFalse.SelectedIndex == 0)
                return;

            // Index 0 is "[No column]" and both-zero was rejected above, so this rejects English
            // and German mapped to the same real column. For example, solution 1, English 2 and
            // German 0 passes every check and enables Next.
            if (cbColEnglish.SelectedIndex == cbColGerman.SelectedIndex)
                return;

            if (cbColTrueFalse.SelectedIndex == cbColEnglish.SelectedIndex)
                return;

            if (cbColTrueFalse.SelectedIndex == cbColGerman.SelectedIndex)
                return;

            Page1.CanSelectNextPage = true;
        }

        /// <summary>
        /// Page changed event handler - prepare column maps or preview...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Wizard_PageChanged(object sender, RoutedEventArgs e)
        {
            // The pages are told apart by their element names.
            if (wizard.SelectedPage.Name == "Page1")
                prepare_page1();
            if (wizard.SelectedPage.Name == "LastPage")
                prepare_lastPage();
        }

        /// <summary>
        /// Finish clicked, parse data for import...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Wizard_Finish_Click(object sender, RoutedEventArgs e)
        {
            // Data stays empty when no row had a recognised solution and at least one non-empty
            // text.
            if (data.Count == 0)
            {
                MessageBox.Show("There are no data to import!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            try
            {
                StringBuilder sb = new StringBuilder();

                for (int i = 0; i < data.Count; i++)
                {
                    // A true question with only German text "Die Erde ist rund" produces "@TF@",
                    // "TRUE()", the text, "@;TF@" and a blank line, indented with two, three, four
                    // and two tabs.
                    sb.AppendLine("\t\t@TF@");
                    sb.AppendLine("\t\t\t" + (data[i].Solution ? "TRUE()" : "FALSE()"));

                    // With both languages present, each text goes in its own german or english
                    // block. Otherwise the single non-empty text is written bare, and German wins
                    // if both checks fail on English.
                    if (!string.IsNullOrEmpty(data[i].English) && !string.IsNullOrEmpty(data[i].German))
                    {
                        sb.AppendLine("\t\t\t\t@german@");
                        sb.AppendLine("\t\t\t\t\t" + data[i].German);
                        sb.AppendLine("\t\t\t\t@;german@");
                        sb.AppendLine("\t\t\t\t@english@");
                        sb.AppendLine("\t\t\t\t\t" + data[i].English);
                        sb.AppendLine("\t\t\t\t@;english@");
                    }
                    else
                        sb.AppendLine("\t\t\t\t" + (!string.IsNullOrEmpty(data[i].German) ? data[i].German : data[i].English));

                    sb.AppendLine("\t\t@;TF@");
                    sb.AppendLine();
                }

                Code = sb.ToString();

                DialogResult = true;

                Close();
            }
            catch { }
        }

        /// <summary>
        /// Wizard cancel button clicked...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Wizard_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;

            Close();
        }

        /// <summary>
        /// Prepare first page - build column maps...
        /// </summary>
        private void prepare_page1()
        {
            // columns
            List<string> listColumns = new List<string>(new string[] { "[No column]" });

            // for csv
            if (csv)
            {
                // The selected item is matched to a delimiter by its string form. The field is set
                // again here because the user may have changed the choice after detection.
                delimiter = null;

                for (int i = 0; (i < Delimiter.Delimiters.Length) && (delimiter == null); i++)
                    if (Delimiter.Delimiters[i].ToString() == cbOption.SelectedItem as string)
                        delimiter = Delimiter.Delimiters[i];

                using (FileStream fs = new FileStream(file.FullName, FileMode.Open, FileAccess.Read))
                using (StreamReader sr = new StreamReader(fs, Encoding.UTF8))
                {
                    // Only the first line is read, and its field count decides how many columns
                    // are offered.
                    string line = sr.ReadLine();

                    if (line != null)
                    {
                        var cols = line.Split(new char[] { delimiter.Character });

                        char col = 'A';

                        for (int i = 0; i < cols.Length; i++)
                        {
                            // Entry i+1 of listColumns stands for cols[i], because "[No column]"
                            // occupies index 0; prepare_lastPage undoes this offset with
                            // SelectedIndex - 1.
                            listColumns.Add((cbColumnHeader.IsChecked == true) ? cols[i] : "Column " + col.ToString());

                            col++;
                        }
                    }
                }
            }
            else    // for worksheet
            {
                var ws = excelFile[cbOption.SelectedItem.ToString()];

                // Row 1 is scanned from column A until the first null cell, so a gap in the first
                // row ends the column list.
                for (char currentColumn = 'A'; ws[currentColumn + "1"] != null; currentColumn++)
                {
                    listColumns.Add((cbColumnHeader.IsChecked == true) ? ws[currentColumn + "1"].ToString() : "Column " + currentColumn.ToString());
                }
            }

            // All three boxes share one list. Resetting them to 0 triggers cbCol_SelectionChanged,
            // which disables Next until a valid mapping is chosen.
            cbColTrueFalse.ItemsSource = listColumns;
            cbColEnglish.ItemsSource = listColumns;
            cbColGerman.ItemsSource = listColumns;
            cbColTrueFalse.SelectedIndex = 0;
            cbColEnglish.SelectedIndex = 0;
            cbColGerman.SelectedIndex = 0;

            if (cbColumnHeader.IsChecked == true)
            {
                // Each header can take at most one role, in the order solution, English, German.
                // When several columns match the same role, the last one wins.
                for (int i = 0; i < listColumns.Count; i++)
                {
                    if (answerTitles.Contains(listColumns[i].ToLower()))
                        cbColTrueFalse.SelectedIndex = i;

                    else if (englishTitles.Contains(listColumns[i].ToLower()))
                        cbColEnglish.SelectedIndex = i;

                    else if (germanTitles.Contains(listColumns[i].ToLower()))
                        cbColGerman.SelectedIndex = i;
                }
            }
        }

        /// <summary>
        /// Prepare the last page - preview imported questions
        /// </summary>
        private void prepare_lastPage()
        {
            // Starting from an empty list means going back and changing the mapping never mixes in
            // rows from an earlier preview.
            data = new List<TrueFalseModel>();

            if (csv)    // csv
            {
                using (FileStream fs = new FileStream(file.FullName, FileMode.Open, FileAccess.Read))
                using (StreamReader sr = new StreamReader(fs, Encoding.UTF8))
                {
                    string line = sr.ReadLine();

                    if (line != null)
                    {
                        // When headers are on, the header line is discarded and reading starts at
                        // the second line.
                        if (cbColumnHeader.IsChecked == true)
                            line = sr.ReadLine();

                        while (line != null)
                        {
                            try
                            {
                                bool? solution = null;

                                // A row with fewer fields than a mapped column index throws, and
                                // the catch below drops only that row before the loop continues.
                                var cols = line.Split(new char[] { delimiter.Character });

                                // get solution
                                var colS = cols[cbColTrueFalse.SelectedIndex - 1].ToLower();

                                // answer - true
                                if (trueNames.Contains(colS))
                                    solution = true;

                                // answer - false
                                if (falseNames.Contains(colS))
                                    solution = false;

                                // Rows whose solution text is in neither list are dropped, and so
                                // are rows where both question texts end up empty.
                                if (solution != null)
                                {
                                    TrueFalseModel trueFalseModel = new TrueFalseModel() { Solution = solution.Value };

                                    if (cbColEnglish.SelectedIndex > 0)
                                        trueFalseModel.English = cols[cbColEnglish.SelectedIndex - 1].Trim();

                                    if (cbColGerman.SelectedIndex > 0)
                                        trueFalseModel.German = cols[cbColGerman.SelectedIndex - 1].Trim();

                                    if (!string.IsNullOrEmpty(trueFalseModel.German) || !string.IsNullOrEmpty(trueFalseModel.English))
                                        data.Add(trueFalseModel);
                                }
                            }
                            catch { }

                            line = sr.ReadLine();
                        }
                    }
                }
            }
            else    // Excel
            {
                var ws = excelFile[cbOption.SelectedItem.ToString()];

                // Worksheet rows are 1-based, and row 1 is skipped when it holds headers.
                int line = (cbColumnHeader.IsChecked == true) ? 2 : 1;

                // (char)(64 + index) turns the combo index into a column letter: 1 gives 'A', 2
                // gives 'B', which matches the "[No column]" offset. Unlike the CSV branch, the
                // loop stops at the first row whose solution cell is null, so rows after a blank
                // solution cell are not read.
                while (ws[((char)(64 + cbColTrueFalse.SelectedIndex)).ToString() + line.ToString()] != null)
                {
                    try
                    {
                        bool? solution = null;

                        // get solution
                        var colS = ws[((char)(64 + cbColTrueFalse.SelectedIndex)).ToString() + line.ToString()].ToString().ToLower();

                        // answer - true
                        if (trueNames.Contains(colS))
                            solution = true;

                        // answer - false
                        if (falseNames.Contains(colS))
                            solution = false;

                        if (solution != null)
                        {
                            TrueFalseModel trueFalseModel = new TrueFalseModel() { Solution = solution.Value };

                            if (cbColEnglish.SelectedIndex > 0)
                                trueFalseModel.English = read_excel_cell_with_format(ws[((char)(64 + cbColEnglish.SelectedIndex)) + line.ToString()]).Trim();

                            if (cbColGerman.SelectedIndex > 0)
                                trueFalseModel.German = read_excel_cell_with_format(ws[((char)(64 + cbColGerman.SelectedIndex)) + line.ToString()]).Trim();

                            if (!string.IsNullOrEmpty(trueFalseModel.German) || !string.IsNullOrEmpty(trueFalseModel.English))
                                data.Add(trueFalseModel);
                        }
                    }
                    catch { }

                    line++;
                }
            }

            // The grid shows exactly the list that Finish will serialize.
            gridPreview.ItemsSource = data;
        }

        /// <summary>
        /// Read Excel cell - possibly of type string or StringCollection - return formatted text
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        string read_excel_cell_with_format(object cell)
        {
            // Exact type comparison is used here, so only Excel.String and Excel.StringCollection
            // cells produce text.
            if (cell == null || (cell.GetType() != typeof(Excel.String) && cell.GetType() != typeof(Excel.StringCollection)))
                return "";

            List<Excel.String> collection = new List<Excel.String>();

            if (cell.GetType() == typeof(Excel.String))
                collection.Add((Excel.String)cell);
            else
            {
                for (int j = 0; j < ((Excel.StringCollection)cell).Count; j++)
                    collection.Add(((Excel.StringCollection)cell)[j]);
            }

            string txt = "";

            for (int j = 0; j < collection.Count; j++)
            {
                // Opening tags are appended in the order em, it, uline, and each closing tag is
                // prepended, so tags close in reverse. A bold and italic run "x" becomes
                // "@em@@it@x@;it@@;em@".
                string closingTags = "";

                if (collection[j].Bold)
                {
                    txt += "@em@";
                    closingTags = "@;em@" + closingTags;
                }
                if (collection[j].Italic)
                {
                    txt += "@it@";
                    closingTags = "@;it@" + closingTags;
                }
                if (collection[j].Underline)
                {
                    txt += "@uline@";
                    closingTags = "@;uline@" + closingTags;
                }

                txt += collection[j].Text + closingTags;
            }

            return txt;
        }

        #endregion

        #region Dialog

        /// <summary>
        /// Window opening as a dialog...
        /// </summary>
        /// <returns></returns>
        public bool Dialog()
        {
            // ShowDialog returns a nullable bool, and both null and false map to false.
            return ShowDialog() == true;
        }

        #endregion
    }
}
