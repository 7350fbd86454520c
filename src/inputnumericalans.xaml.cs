/*
 * Collects a numeric answer in a modal dialog and turns it into an @numericalans(...) code string.
 * In single mode one points value and one typed value are used; in multiple mode the grid edits
 * lstPV, a list of points/value rows, directly. Every text or grid edit re-runs Validate, which
 * enables OK only when there is usable input. rbNumberOfValues_CheckedChanged swaps the visible
 * controls and the window height between the two modes. After Dialog returns true, the caller
 * reads Code, which builds the string from the current control states.
 */
using Microsoft.Win32;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace LorraRex
{
    /// <summary>
    /// Interaction logic for InputNumericalans.xaml
    /// </summary>
    public partial class InputNumericalans : Window, ICodeInsert
    {
        /// <summary>
        /// Rounded-note setting passed in by the caller; Code writes a roundedNote option only when
        /// the local choice differs from it.
        /// </summary>
        private bool bParentRoundedNote;
        private List<PointValue> lstPV = new List<PointValue>();

        public InputNumericalans(bool parentRoundedNote = true)
        {
            bParentRoundedNote = parentRoundedNote;
            Icon = App.GetIcon();
            DataContext = this;
            InitializeComponent();

            // Taken after InitializeComponent so it holds the XAML height; the mode switch sets
            // Height from this value rather than adding to the current Height, so toggling back
            // and forth never makes the window keep growing.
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

                retStr = "@numericalans(";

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
                    // The typed text is inserted as is, with no quoting or number parsing.
                    retStr += tbValue.Text;
                }
                else
                {
                    retStr += "[";
                    for (int i = 0; i < lstPV.Count; i++)
                    {
                        if (i > 0)
                            retStr += ",";
                        retStr += lstPV[i].Value;
                    }
                    retStr += "]";
                }

                // tolerance is optional and can be used for single or multiple
                if (cbTolerance.IsChecked == true)
                    retStr += ",tolerance=" + udTolerance.Value.ToString(CultureInfo.InvariantCulture);

                // if rounded note is global, leave it unsignaled
                if (rbRNGlobal.IsChecked != true)
                {
                    if (rbRNOn.IsChecked == true && !bParentRoundedNote)
                        retStr += ",roundedNote=True";
                    else if (rbRNOff.IsChecked == true && bParentRoundedNote)
                        retStr += ",roundedNote=False";
                }

                if (cbPityPoints.IsChecked == true)
                    retStr += ",pityPoints=" + udPityPoints.Value.ToString(CultureInfo.InvariantCulture);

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

        double baseHeight;
        private void rbNumberOfValues_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // Returns while any named control is still null, as can happen if the radio button
            // events fire during InitializeComponent; the constructor calls this method again
            // afterwards.
            if (rbVCMore == null || dataGrid == null || tbValue == null || udPoints == null || rowExtend == null)
                return;

            if (rbVCMore.IsChecked == true)
            {
                // The window grows by 80, matching the row growing from 24 to 104, to make room
                // for the grid.
                Height = baseHeight + 80;
                dataGrid.Visibility = Visibility.Visible;
                tbValue.Visibility = Visibility.Hidden;
                udPoints.Visibility = Visibility.Hidden;
                rowExtend.Height = new GridLength(104);
            }
            else
            {
                Height = baseHeight;
                dataGrid.Visibility = Visibility.Hidden;
                tbValue.Visibility = Visibility.Visible;
                udPoints.Visibility = Visibility.Visible;
                rowExtend.Height = new GridLength(24);
            }

            Validate();
        }

        public bool Dialog()
        {
            // ShowDialog returns a nullable bool, so closing the window without OK gives false.
            return ShowDialog() == true;
        }
    }
}
