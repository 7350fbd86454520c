/*
 * Collects a text answer in a modal dialog and turns it into an @textans(...) code string, with
 * one or several accepted values and optional regex and case-sensitivity flags. lstPV backs the
 * grid for multiple mode, and every text or grid edit re-runs Validate so OK is enabled only when
 * there is usable input. rbNumberOfValues_CheckedChanged handles both the mode radio buttons and
 * the regex checkbox: it keeps regex and multiple mode apart, resizes the window, and starts or
 * stops a half-second DispatcherTimer. While that timer runs, Timer_Tick highlights the text in
 * the test box that the typed expression matches. After Dialog returns true, the caller reads
 * Code.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

namespace LorraRex
{
    /// <summary>
    /// Interaction logic for InputTextans.xaml
    /// </summary>
    public partial class InputTextans : Window, ICodeInsert
    {
        private List<PointValue> lstPV = new List<PointValue>();

        public InputTextans()
        {
            Icon = App.GetIcon();
            DataContext = this;
            InitializeComponent();

            baseHeight = Height;

            // add events for validation purposes
            tbValue.TextChanged += (s, e) => { Validate(); };
            dataGrid.AddingNewItem += (s, e) => { Validate(); };
            dataGrid.CellEditEnding += (s, e) => { Validate(); };
            dataGrid.CurrentCellChanged += (s, e) => { Validate(); };
            dataGrid.InitializingNewItem += (s, e) => { Validate(); };
            dataGrid.RowEditEnding += (s, e) => { Validate(); };
            dataGrid.SelectionChanged += (s, e) => { Validate(); };
            dataGrid.UnloadingRow += (s, e) => { Validate(); };

            // use object in memory for the grid
            dataGrid.ItemsSource = lstPV;

            // display proper content
            rbNumberOfValues_CheckedChanged(null, null);

            // validation
            Validate();

            // the regular expression test timer ends with the window
            Closed += (s, e) => { if (timer != null) timer.Stop(); };
        }

        public string Code
        {
            get
            {
                string retStr;

                // empty cells should be have been deleted already
                if (rbVCMore.IsChecked == true)
                    for (int i = lstPV.Count - 1; i >= 0; i--)
                        if (string.IsNullOrEmpty(lstPV[i].Value) || string.IsNullOrWhiteSpace(lstPV[i].Value))
                            lstPV.RemoveAt(i);

                retStr = "@textans(";

                // points can only be single or multiple
                if (rbVC1.IsChecked == true)
                {
                    retStr += udPoints.Value.ToString();
                }
                else
                {
                    retStr += "[";
                    for (int i = 0; i < lstPV.Count; i++)
                    {
                        if (i > 0)
                            retStr += ",";
                        retStr += lstPV[i].Points.ToString();
                    }
                    retStr += "]";
                }

                retStr += ",";

                // values can only be single or multiple
                if (rbVC1.IsChecked == true)
                {
                    retStr += tbValue.Text;
                }
                else
                {
                    retStr += "[";
                    for (int i = 0; i < lstPV.Count; i++)
                    {
                        if (i > 0)
                            retStr += ",";
                        retStr += "\"" + lstPV[i].Value + "\"";
                    }
                    retStr += "]";
                }

                // possible options
                if (cbRegex.IsChecked == true)
                    retStr += ",regex=True";
                if (cbCaseSensitive.IsChecked == true)
                    retStr += ",caseSensitive=True";

                retStr += ")@";
                return retStr;
            }
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // set dialog result
            DialogResult = true;
            Close();
        }

        private void Validate()
        {
            if (rbVC1.IsChecked == true)
            {
                // A whitespace-only value counts as empty.
                btnOK.IsEnabled = !string.IsNullOrEmpty(tbValue.Text) && !string.IsNullOrWhiteSpace(tbValue.Text);
                return;
            }

            // so multiple mode, rows must be more than 0 checked with non-empty values
            int iValide = 0;
            // Blank rows may stay as long as at least one filled row exists, since Code removes
            // them when the string is built.
            for (int i = 0; i < lstPV.Count; i++)
                if (!string.IsNullOrEmpty(lstPV[i].Value) && !string.IsNullOrWhiteSpace(lstPV[i].Value))
                    iValide++;

            btnOK.IsEnabled = iValide > 0;
        }

        private void rbNumberOfValues_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // Returns while any named control is still null, as can happen if the checkbox or
            // radio events fire during InitializeComponent; the constructor calls this again
            // afterwards.
            if (rbVCMore == null || dataGrid == null || tbValue == null || udPoints == null || rowExtend1 == null
                 || rowExtend2 == null || lblTest == null || tbTest == null)
                return;

            // Height is rebuilt from baseHeight on each call, adding 80 for the grid and 100 for
            // the test area, so repeated toggling never makes the window keep growing.
            var newheight = baseHeight;

            // since no regex with multiple mode
            if (rbVCMore.IsChecked == true && sender == rbVCMore)
                cbRegex.IsChecked = false;
            if (cbRegex.IsChecked == true && sender == cbRegex)
                rbVC1.IsChecked = true;

            if (rbVCMore.IsChecked == true)
            {
                newheight += 80;
                dataGrid.Visibility = Visibility.Visible;
                tbValue.Visibility = Visibility.Hidden;
                udPoints.Visibility = Visibility.Hidden;
                rowExtend1.Height = new GridLength(104);
                cbRegex.Content = "Values are regular expressions";
            }
            else
            {
                dataGrid.Visibility = Visibility.Hidden;
                tbValue.Visibility = Visibility.Visible;
                udPoints.Visibility = Visibility.Visible;
                rowExtend1.Height = new GridLength(24);
                cbRegex.Content = "Value is a regular expression";
            }

            if (cbRegex.IsChecked == true)
            {
                newheight += 100;
                tbTest.Visibility = Visibility.Visible;
                lblTest.Visibility = Visibility.Visible;
                rowExtend2.Height = new GridLength(80);
                // The timer is created only when none exists, so repeated calls while regex stays
                // checked do not add extra Tick handlers.
                if (timer == null)
                {
                    timer = new DispatcherTimer();
                    timer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                    timer.Tick += Timer_Tick;
                    timer.Start();
                }
            }
            else
            {
                tbTest.Visibility = Visibility.Hidden;
                lblTest.Visibility = Visibility.Hidden;
                rowExtend2.Height = new GridLength(0);
                // Stopping and dropping the timer lets the next regex activation create a fresh
                // one.
                if (timer != null)
                {
                    timer.Stop();
                    timer = null;
                }
            }

            Height = newheight;

            Validate();
        }

        double baseHeight;
        DispatcherTimer timer;

        /// <summary>
        /// Runs every 500 ms while regex mode is on. It clears all highlighting, compiles tbValue
        /// as a pattern, and for each match in each trimmed line of the test text, scans every text
        /// run of the document for that matched text.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            TextRange textRange = new TextRange(tbTest.Document.ContentStart, tbTest.Document.ContentEnd);

            // An empty test box or an empty pattern ends the tick before the clearing step, so
            // earlier highlights then stay in place.
            if (textRange.Text.Trim() == "" || string.IsNullOrEmpty(tbValue.Text))
                return;

            // remove backgrounds
            textRange.ApplyPropertyValue(TextElement.BackgroundProperty, null);

            try
            {
                // An invalid pattern throws here and the empty catch ends the tick, leaving the
                // test text unhighlighted until the pattern compiles.
                Regex regex = new Regex(tbValue.Text);

                foreach (string l in textRange.Text.Trim().Split('\n'))
                    foreach (Match match in regex.Matches(l.Trim()))
                        for (TextPointer position = tbTest.Document.ContentStart; position != null; position = position.GetNextContextPosition(LogicalDirection.Forward))
                        {
                            if (position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                            {
                                string s = position.GetTextInRun(LogicalDirection.Forward);
                                // The search looks for the matched text itself, so every
                                // occurrence of it in the run is highlighted, not only the one at
                                // the match position.
                                int i = s.IndexOf(match.Groups[0].Value);

                                while (i >= 0)
                                {
                                    TextPointer start = position.GetPositionAtOffset(i);
                                    TextPointer end = start.GetPositionAtOffset(match.Groups[0].Value.Length);
                                    TextRange tr = new TextRange(start, end);
                                    tr.ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.Yellow);
                                    // Searching again from i + 1 also finds overlapping
                                    // occurrences; for matched text "aa" in the run "aaa", offsets
                                    // 0 and 1 are both highlighted.
                                    i = s.IndexOf(match.Groups[0].Value, i + 1);
                                }
                            }
                        }
            }
            catch
            {
            }
        }

        public bool Dialog()
        {
            return ShowDialog() == true;
        }

        /// <summary>
        /// Shows a notice and opens a web page, then checks rbTBSingle again, returning the choice
        /// to single-line input.
        /// </summary>
        private void rbTBMulti_Checked(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("This feature is only available in the Pro version.\n\nIn the Free version no multiline input fields can be inserted.", "Input format not available", MessageBoxButton.OK, MessageBoxImage.Information);
            System.Diagnostics.Process.Start("https://www.product-site.example");
            rbTBSingle.IsChecked = true;
        }
    }
}
