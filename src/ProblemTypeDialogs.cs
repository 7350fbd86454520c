/*
 * Builds three WPF option panels, each a ProblemTypeOptions subclass that lays out checkboxes,
 * radio buttons and up-down spinners in a Grid and assigns it to Content. Handlers are attached
 * only after each control's initial state is set in its initializer, so the inherited options
 * dictionary gains a key only when the user changes a control. The essay panel is the exception
 * and seeds its three keys up front. Each handler stores one plain value under a fixed key. The
 * templates' CreateConfig later reads those keys and writes only the ones that differ from its
 * defaults, so untouched initial states such as the checked comment field produce no config line.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace LorraRex
{
    /// <summary>
    /// Option panel for embedded problems
    /// </summary>
    public class ProblemTypeEmbeddedOptions : ProblemTypeOptions
    {
        /// <summary>
        /// Kept as a field because the tolerance checkbox handler must enable, disable and reset
        /// this spinner; the other controls are only reached through the sender of their own
        /// handlers.
        /// </summary>
        private DoubleUpDown udGlobalTolerance = null;
        /// <summary>
        /// Same role for the deduction checkbox, which toggles and resets this spinner.
        /// </summary>
        private IntegerUpDown udGlobalDeduction = null;

        public ProblemTypeEmbeddedOptions()
        {
            Title = "Embedded options";
            Description = "Settings for embedded problems";

            Grid content = new Grid();

            // Seven rows: single-line option rows of 22 or 24 pixels, one 54-pixel row for the
            // wrapping deduction text, and a final star row that takes any leftover height; three
            // equal columns put the spinners in the middle column.
            content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(22) });
            content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(24) });
            content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(54) });
            content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(22) });
            content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(22) });
            content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(22) });
            content.RowDefinitions.Add(new RowDefinition());
            content.ColumnDefinitions.Add(new ColumnDefinition());
            content.ColumnDefinitions.Add(new ColumnDefinition());
            content.ColumnDefinitions.Add(new ColumnDefinition());

            // IsChecked is set in the initializer before the handler is attached, so the initial
            // false never reaches options; CreateConfig's default for keepfloat is also false, so
            // the file is the same either way.
            CheckBox cbKeepfloat = new CheckBox() { VerticalAlignment = VerticalAlignment.Center, IsChecked = false, Content = "Show decimal representation of floating point numbers by default (instead of fractions)." };
            // Checked and Unchecked share one handler that reads the new state from the sender, so
            // a single method records both directions; every checkbox below is wired the same way.
            cbKeepfloat.Checked += cbKeepfloat_CheckedChanged;
            cbKeepfloat.Unchecked += cbKeepfloat_CheckedChanged;
            content.Children.Add(cbKeepfloat);
            Grid.SetRow(cbKeepfloat, 0);
            Grid.SetColumnSpan(cbKeepfloat, 3);

            CheckBox cbGlobalTolerance = new CheckBox() { VerticalAlignment = VerticalAlignment.Center, IsChecked = false, Content = "Set global tolerance:" };
            cbGlobalTolerance.Checked += cbGlobalTolerance_CheckedChanged;
            cbGlobalTolerance.Unchecked += cbGlobalTolerance_CheckedChanged;
            content.Children.Add(cbGlobalTolerance);
            Grid.SetRow(cbGlobalTolerance, 1);
            
            // Starts disabled at 0.001, the same value CreateConfig treats as the tolerance
            // default, and its Minimum keeps the tolerance above zero.
            udGlobalTolerance = new DoubleUpDown() { Minimum = 0.0000001, Maximum = 100000, Value = 0.001, Margin = new Thickness(0, 2, 0, 2), IsEnabled = false };
            udGlobalTolerance.ValueChanged += udGlobalTolerance_ValueChanged;
            content.Children.Add(udGlobalTolerance);
            Grid.SetRow(udGlobalTolerance, 1);
            Grid.SetColumn(udGlobalTolerance, 1);

            // Top alignment here and bottom alignment on the spinner placed in the same row let
            // the wrapped text and the spinner share the 54-pixel cell, text above and spinner
            // below.
            CheckBox cbGlobalDeduction = new CheckBox() { VerticalAlignment = VerticalAlignment.Top, IsChecked = false, Content = new TextBlock() { TextWrapping = TextWrapping.Wrap, Text = "Set relative amount of points deducted for wrong answers to true-false questions in percent; set to 100 in order to deduct the same amount of points that would be received for a correct answer." } };
            cbGlobalDeduction.Checked += cbGlobalDeduction_CheckedChanged;
            cbGlobalDeduction.Unchecked += cbGlobalDeduction_CheckedChanged;
            content.Children.Add(cbGlobalDeduction);
            Grid.SetRow(cbGlobalDeduction, 2);
            Grid.SetColumnSpan(cbGlobalDeduction, 3);

            // The 0 to 100 range matches the percent in the label; 0 is both the reset value and
            // CreateConfig's default for tfdeduction, so an untouched or reset spinner yields no
            // config line.
            udGlobalDeduction = new IntegerUpDown() { VerticalAlignment = VerticalAlignment.Bottom, Height = 20, Minimum = 0, Maximum = 100, Value = 0, Margin = new Thickness(0, 2, 0, 2), IsEnabled = false };
            udGlobalDeduction.ValueChanged += udGlobalDeduction_ValueChanged;
            content.Children.Add(udGlobalDeduction);
            Grid.SetRow(udGlobalDeduction, 2);
            Grid.SetColumn(udGlobalDeduction, 1);

            // Starts checked, matching CreateConfig's true default for roundednote; the comment
            // field and wildcards boxes below likewise start at their true defaults.
            CheckBox cbRoundednote = new CheckBox() { VerticalAlignment = VerticalAlignment.Center, IsChecked = true, Content = "Show “(rounded)” next to each answer field where a rounded answer is expected." };
            cbRoundednote.Checked += cbRoundednote_CheckedChanged;
            cbRoundednote.Unchecked += cbRoundednote_CheckedChanged;
            content.Children.Add(cbRoundednote);
            Grid.SetRow(cbRoundednote, 3);
            Grid.SetColumnSpan(cbRoundednote, 3);

            CheckBox cbCommentfield = new CheckBox() { VerticalAlignment = VerticalAlignment.Center, IsChecked = true, Content = "Show a text field for comments at the end of each problem." };
            cbCommentfield.Checked += cbCommentfield_CheckedChanged;
            cbCommentfield.Unchecked += cbCommentfield_CheckedChanged;
            content.Children.Add(cbCommentfield);
            Grid.SetRow(cbCommentfield, 4);
            Grid.SetColumnSpan(cbCommentfield, 3);

            CheckBox cbWildcards = new CheckBox() { VerticalAlignment = VerticalAlignment.Center, IsChecked = true, Content = "Use wildcards characters for text answer fields." };
            cbWildcards.Checked += cbWildcards_CheckedChanged;
            cbWildcards.Unchecked += cbWildcards_CheckedChanged;
            content.Children.Add(cbWildcards);
            Grid.SetRow(cbWildcards, 5);
            Grid.SetColumnSpan(cbWildcards, 3);

            this.Content = content;
        }

        private void cbCommentfield_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool; comparing with true turns null into false, so the
            // stored value is always a bool, which CreateConfig writes as True or False.
            options["commentfield"] = (sender as CheckBox).IsChecked == true;
        }

        private void cbWildcards_CheckedChanged(object sender, RoutedEventArgs e)
        {
            options["wildcards"] = (sender as CheckBox).IsChecked == true;
        }

        private void cbRoundednote_CheckedChanged(object sender, RoutedEventArgs e)
        {
            options["roundednote"] = (sender as CheckBox).IsChecked == true;
        }

        private void udGlobalDeduction_ValueChanged(object sender, EventArgs e)
        {
            options["tfdeduction"] = (sender as IntegerUpDown).Value;
        }

        private void cbGlobalDeduction_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // Enabling only unlocks the spinner; tfdeduction is stored once its value changes from
            // there. Disabling resets the spinner to 0 and then removes the key.
            udGlobalDeduction.IsEnabled = (sender as CheckBox).IsChecked == true;
            if (udGlobalDeduction.IsEnabled == false)
            {
                // The reset comes before the removal: if setting Value raises ValueChanged, the
                // handler stores tfdeduction again, and the removal that follows still leaves the
                // key absent.
                udGlobalDeduction.Value = 0;
                if (options.ContainsKey("tfdeduction"))
                    options.Remove("tfdeduction");
            }
        }

        private void udGlobalTolerance_ValueChanged(object sender, EventArgs e)
        {
            options["tolerance"] = (sender as DoubleUpDown).Value;
        }

        private void cbGlobalTolerance_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // Unlike the deduction box, enabling stores the spinner's current value at once; after
            // an earlier disable that value is back at 0.001, which CreateConfig omits as the
            // default.
            udGlobalTolerance.IsEnabled = (sender as CheckBox).IsChecked == true;
            if (udGlobalTolerance.IsEnabled == false)
            {
                // Resetting before removing follows the same order as the deduction handler, so a
                // ValueChanged raised by the reset cannot leave tolerance behind.
                udGlobalTolerance.Value = 0.001;
                if (options.ContainsKey("tolerance"))
                    options.Remove("tolerance");
            }
            else
                options["tolerance"] = udGlobalTolerance.Value;
        }

        private void cbKeepfloat_CheckedChanged(object sender, RoutedEventArgs e)
        {
            options["keepfloat"] = (sender as CheckBox).IsChecked == true;
        }
    }

    /// <summary>
    /// Option panel for true/false problems
    /// </summary>
    public class ProblemTypeTrueFalseOptions : ProblemTypeOptions
    {
        /// <summary>
        /// Needed as a field so the deduction checkbox handler can enable, disable and reset it.
        /// </summary>
        private IntegerUpDown udGlobalDeduction = null;

        public ProblemTypeTrueFalseOptions()
        {
            Title = "True/False options";
            Description = "Settings for true/false problems";

            Grid content = new Grid();

            // The 54-pixel first row holds the wrapping deduction text with its spinner at the
            // bottom of column 1, as in the embedded panel; two 22-pixel rows follow for the other
            // checkboxes.
            content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(54) });
            content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(22) });
            content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(22) });
            content.RowDefinitions.Add(new RowDefinition());
            content.ColumnDefinitions.Add(new ColumnDefinition());
            content.ColumnDefinitions.Add(new ColumnDefinition());
            content.ColumnDefinitions.Add(new ColumnDefinition());
            
            CheckBox cbGlobalDeduction = new CheckBox() { VerticalAlignment = VerticalAlignment.Top, IsChecked = false, Content = new TextBlock() { TextWrapping = TextWrapping.Wrap, Text = "Set relative amount of points deducted for wrong answers to true-false questions in percent; set to 100 in order to deduct the same amount of points that would be received for a correct answer." } };
            cbGlobalDeduction.Checked += cbGlobalDeduction_CheckedChanged;
            cbGlobalDeduction.Unchecked += cbGlobalDeduction_CheckedChanged;
            content.Children.Add(cbGlobalDeduction);
            Grid.SetRow(cbGlobalDeduction, 0);
            Grid.SetColumnSpan(cbGlobalDeduction, 3);

            udGlobalDeduction = new IntegerUpDown() { VerticalAlignment = VerticalAlignment.Bottom, Height = 20, Minimum = 0, Maximum = 100, Value = 0, Margin = new Thickness(0, 2, 0, 2), IsEnabled = false };
            udGlobalDeduction.ValueChanged += udGlobalDeduction_ValueChanged;
            content.Children.Add(udGlobalDeduction);
            Grid.SetRow(udGlobalDeduction, 0);
            Grid.SetColumn(udGlobalDeduction, 1);

            // Starts checked, matching CreateConfig's true default for shuffletasks, so leaving it
            // alone writes nothing to the file.
            CheckBox cbShuffletasks = new CheckBox() { VerticalAlignment = VerticalAlignment.Center, IsChecked = true, Content = "Whether to shuffle tasks and true-false items." };
            cbShuffletasks.Checked += cbShuffletasks_CheckedChanged;
            cbShuffletasks.Unchecked += cbShuffletasks_CheckedChanged;
            content.Children.Add(cbShuffletasks);
            Grid.SetRow(cbShuffletasks, 1);
            Grid.SetColumnSpan(cbShuffletasks, 3);

            CheckBox cbCommentfield = new CheckBox() { VerticalAlignment = VerticalAlignment.Center, IsChecked = true, Content = "Show a text field for comments at the end of each problem." };
            cbCommentfield.Checked += cbCommentfield_CheckedChanged;
            cbCommentfield.Unchecked += cbCommentfield_CheckedChanged;
            content.Children.Add(cbCommentfield);
            Grid.SetRow(cbCommentfield, 2);
            Grid.SetColumnSpan(cbCommentfield, 3);

            this.Content = content;
        }

        private void cbCommentfield_CheckedChanged(object sender, RoutedEventArgs e)
        {
            options["commentfield"] = (sender as CheckBox).IsChecked == true;
        }

        private void cbShuffletasks_CheckedChanged(object sender, RoutedEventArgs e)
        {
            options["shuffletasks"] = (sender as CheckBox).IsChecked == true;
        }

        private void udGlobalDeduction_ValueChanged(object sender, EventArgs e)
        {
            // Uses the same tfdeduction key and 0 to 100 range as the embedded panel, so both
            // panels feed the same config line.
            options["tfdeduction"] = (sender as IntegerUpDown).Value;
        }

        private void cbGlobalDeduction_CheckedChanged(object sender, RoutedEventArgs e)
        {
            udGlobalDeduction.IsEnabled = (sender as CheckBox).IsChecked == true;
            if (udGlobalDeduction.IsEnabled == false)
            {
                // Reset to 0 before the key is removed, so a ValueChanged raised by the reset is
                // cleared by the removal that follows.
                udGlobalDeduction.Value = 0;
                if (options.ContainsKey("tfdeduction"))
                    options.Remove("tfdeduction");
            }
        }
    }

    /// <summary>
    /// Option panel for essay problems
    /// </summary>
    public class ProblemTypeEssayOptions : ProblemTypeOptions
    {
        public ProblemTypeEssayOptions()
        {
            Title = "Essay options";
            Description = "Settings for free text input";

            // Seeded so the three keys exist before any control event, with values equal to the
            // controls' initial states below (HTML button checked, 14 lines, 1 point); none of
            // these keys is in CreateConfig's list.
            options.Add("editor", "HTML");
            options.Add("lines", 14);
            options.Add("points", 1);

            Grid content = new Grid();

            // Rows 5 and 7 hold no controls and act as 22-pixel gaps between the editor group, the
            // lines row and the points row; column 0 is a fixed 100 pixels for the labels.
            content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(22) });
            content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(22) });
            content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(22) });
            content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(22) }); 
            content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(22) });
            content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(22) });
            content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(24) });
            content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(22) });
            content.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(24) });
            content.RowDefinitions.Add(new RowDefinition());
            content.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(100) });
            content.ColumnDefinitions.Add(new ColumnDefinition());

            TextBlock tbEditor = new TextBlock() { VerticalAlignment = VerticalAlignment.Center, Text = "Editor:" };
            content.Children.Add(tbEditor);
            Grid.SetRow(tbEditor, 0);
            Grid.SetColumnSpan(tbEditor, 2);
            // All four buttons share GroupName EditorType, so checking one unchecks the others.
            // Only Checked is handled, since every new choice arrives as some button becoming
            // checked, and its Tag is the value stored under editor.
            RadioButton rbEditorHTML = new RadioButton() { VerticalAlignment = VerticalAlignment.Center, Content = "HTML editor", GroupName = "EditorType", IsChecked = true, Tag = "HTML" };
            rbEditorHTML.Checked += rbEditor_Checked;
            content.Children.Add(rbEditorHTML);
            Grid.SetRow(rbEditorHTML, 1);
            Grid.SetColumnSpan(rbEditorHTML, 2);
            RadioButton rbEditorHTMLPICK = new RadioButton() { VerticalAlignment = VerticalAlignment.Center, Content = "HTML editor with upload", GroupName = "EditorType", IsChecked = false, Tag = "HTMLPICK" };
            rbEditorHTMLPICK.Checked += rbEditor_Checked;
            content.Children.Add(rbEditorHTMLPICK);
            Grid.SetRow(rbEditorHTMLPICK, 2);
            Grid.SetColumnSpan(rbEditorHTMLPICK, 2);
            RadioButton rbEditorPLAIN = new RadioButton() { VerticalAlignment = VerticalAlignment.Center, Content = "Normal text editor", GroupName = "EditorType", IsChecked = false, Tag = "PLAIN" };
            rbEditorPLAIN.Checked += rbEditor_Checked;
            content.Children.Add(rbEditorPLAIN);
            Grid.SetRow(rbEditorPLAIN, 3);
            Grid.SetColumnSpan(rbEditorPLAIN, 2);
            RadioButton rbEditorMONOSPACE = new RadioButton() { VerticalAlignment = VerticalAlignment.Center, Content = "Code text editor", GroupName = "EditorType", IsChecked = false, Tag = "MONOSPACE" };
            rbEditorMONOSPACE.Checked += rbEditor_Checked;
            content.Children.Add(rbEditorMONOSPACE);
            Grid.SetRow(rbEditorMONOSPACE, 4);
            Grid.SetColumnSpan(rbEditorMONOSPACE, 2);

            TextBlock tbLines = new TextBlock() { Text = "Lines:", VerticalAlignment = VerticalAlignment.Center };
            content.Children.Add(tbLines);
            Grid.SetRow(tbLines, 6);
            // Range 5 to 50; the initial 14 equals the seeded lines value, so options and control
            // agree before any change.
            IntegerUpDown udLines = new IntegerUpDown() { Minimum = 5, Maximum = 50, Value = 14, Margin = new Thickness(0, 2, 0, 2) };
            udLines.ValueChanged += (sender, e) => options["lines"] = (sender as IntegerUpDown).Value;
            content.Children.Add(udLines);
            Grid.SetRow(udLines, 6);
            Grid.SetColumn(udLines, 1);

            TextBlock tbPoints = new TextBlock() { Text = "Points:", VerticalAlignment = VerticalAlignment.Center };
            content.Children.Add(tbPoints);
            Grid.SetRow(tbPoints, 8);
            // Minimum 1 keeps the stored points at one or more; the initial 1 equals the seeded
            // value.
            IntegerUpDown udPoints = new IntegerUpDown() { Minimum = 1, Maximum = 1000, Value = 1, Margin = new Thickness(0, 2, 0, 2) };
            udPoints.ValueChanged += (sender, e) => options["points"] = (sender as IntegerUpDown).Value;
            content.Children.Add(udPoints);
            Grid.SetRow(udPoints, 8);
            Grid.SetColumn(udPoints, 1);

            this.Content = content;
        }

        private void rbEditor_Checked(object sender, RoutedEventArgs e)
        {
            // Reading Tag as a string yields one of HTML, HTMLPICK, PLAIN or MONOSPACE, the tags
            // set on the four buttons.
            options["editor"] = (sender as RadioButton).Tag as string;
        }
    }
}
