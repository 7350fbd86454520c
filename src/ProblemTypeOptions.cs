/*
 * Provides the option pages that collect per-kind settings into a string-keyed dictionary. The
 * abstract base holds the dictionary and the wizard page data, and each subclass writes entries
 * from its controls' event handlers. The exam page builds its grid in code and adds or removes
 * keys as boxes are toggled. Its file list is filled when SetOption receives "filepath", which
 * scans the exam file's folder for problem files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Xml.Linq;
using System.IO;
using ICSharpCode.AvalonEdit.Editing;

namespace LorraRex
{
    public abstract class ProblemTypeOptions : UserControl
    {
        public WizardPageType PageType { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Shared by subclasses and handed out as is by GetOptions, so callers see later changes
        /// and any edits they make.
        /// </summary>
        protected Dictionary<string, object> options = new Dictionary<string, object>();

        public ProblemTypeOptions()
        {
            PageType = WizardPageType.Content;
            Title = "Problem specific options";
            Description = "There are some problem-specific options here.";
            Name = "ProblemOptions";
        }

        public virtual Dictionary<string, object> GetOptions()
        {
            return options;
        }

        public virtual void SetOption(string name, object value)
        {
            // Overwrites any earlier value for the same name.
            options[name] = value;
        }
    }

    public class ProblemTypeExamOptions : ProblemTypeOptions
    {
        private DoubleUpDown udGlobalTolerance;
        private IntegerUpDown udGlobalDeduction;
        private ListView lstProblems;

        public ProblemTypeExamOptions() : base()
        {
            Title = "Exam options";
            Description = "Settings for full exam";

            // There are ten rows: nine fixed heights for the controls and a last star row that
            // lets the problem list, which spans rows 8 and 9, fill the remaining height.
            var optionGrid = new Grid();
            optionGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(22) });
            optionGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(24) });
            optionGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(54) });
            optionGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(22) });
            optionGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(22) });
            optionGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(22) });
            optionGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(22) });
            optionGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(24) });
            optionGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(22) });
            optionGrid.RowDefinitions.Add(new RowDefinition());
            optionGrid.ColumnDefinitions.Add(new ColumnDefinition());
            optionGrid.ColumnDefinitions.Add(new ColumnDefinition());
            optionGrid.ColumnDefinitions.Add(new ColumnDefinition());

            var cbFullexam = new CheckBox() { VerticalAlignment = VerticalAlignment.Center, IsChecked = true, 
                Content = "Compile all exam problems into a single xml file." };
            // Seeded because the handlers are attached after IsChecked is set, so no Checked event
            // reports the initial true.
            options["fullexam"] = true;
            cbFullexam.Checked += cbFullexam_CheckedChanged;
            cbFullexam.Unchecked += cbFullexam_CheckedChanged;
            optionGrid.Children.Add(cbFullexam);
            Grid.SetRow(cbFullexam, 0);
            Grid.SetColumnSpan(cbFullexam, 3);

            var cbGlobalTolerance = new CheckBox() { VerticalAlignment = VerticalAlignment.Center, IsChecked = false, 
                Content = "Set global tolerance:" };
            // No "tolerance" key exists until this box is checked.
            cbGlobalTolerance.Checked += cbGlobalTolerance_CheckedChanged;
            cbGlobalTolerance.Unchecked += cbGlobalTolerance_CheckedChanged;
            optionGrid.Children.Add(cbGlobalTolerance);
            Grid.SetRow(cbGlobalTolerance, 1);

            // The spinner starts disabled and only becomes usable through
            // cbGlobalTolerance_CheckedChanged.
            udGlobalTolerance = new DoubleUpDown() { Minimum = 0.0000001, Maximum = 100000,
                Value = 0.001, Margin = new Thickness(0, 2, 0, 2), IsEnabled = false };
            udGlobalTolerance.ValueChanged += udGlobalTolerance_ValueChanged;
            optionGrid.Children.Add(udGlobalTolerance);
            Grid.SetRow(udGlobalTolerance, 1);
            Grid.SetColumn(udGlobalTolerance, 1);

            var cbGlobalDeduction = new CheckBox()
            {
                VerticalAlignment = VerticalAlignment.Top,
                IsChecked = false,
                Content = new TextBlock {
                    TextWrapping = TextWrapping.Wrap,
                    Text = "Set relative amount of points deducted for wrong answers to true-false questions in percent; set to 100 " +
                        "in order to deduct the same amount of points that would be received for a correct answer."
                }
            };
            cbGlobalDeduction.Checked += cbGlobalDeduction_CheckedChanged;
            cbGlobalDeduction.Unchecked += cbGlobalDeduction_CheckedChanged;
            optionGrid.Children.Add(cbGlobalDeduction);
            Grid.SetRow(cbGlobalDeduction, 2);
            Grid.SetColumnSpan(cbGlobalDeduction, 3);

            // Range 0..100 is the deduction percentage described in the label; 100 deducts as much
            // as a correct answer earns.
            udGlobalDeduction = new IntegerUpDown()
            {
                VerticalAlignment = VerticalAlignment.Bottom, Height = 20, Minimum = 0, Maximum = 100,
                Value = 0, Margin = new Thickness(0, 2, 0, 2), IsEnabled = false
            };
            udGlobalDeduction.ValueChanged += udGlobalDeduction_ValueChanged;
            optionGrid.Children.Add(udGlobalDeduction);
            Grid.SetRow(udGlobalDeduction, 2);
            Grid.SetColumn(udGlobalDeduction, 1);

            // This box and the next three start checked but add no key until toggled, so their
            // keys are missing from GetOptions until the user changes them.
            var cbShuffletasks = new CheckBox() { VerticalAlignment = VerticalAlignment.Center, IsChecked = true, 
                Content = "Whether to shuffle tasks and true-false items." };
            cbShuffletasks.Checked += cbShuffletasks_CheckedChanged;
            cbShuffletasks.Unchecked += cbShuffletasks_CheckedChanged;
            optionGrid.Children.Add(cbShuffletasks);
            Grid.SetRow(cbShuffletasks, 3);
            Grid.SetColumnSpan(cbShuffletasks, 3);

            var cbRoundednote = new CheckBox() { VerticalAlignment = VerticalAlignment.Center, IsChecked = true, 
                Content = "Show “(rounded)” next to each answer field where a rounded answer is expected." };
            cbRoundednote.Checked += cbRoundednote_CheckedChanged;
            cbRoundednote.Unchecked += cbRoundednote_CheckedChanged;
            optionGrid.Children.Add(cbRoundednote);
            Grid.SetRow(cbRoundednote, 4);
            Grid.SetColumnSpan(cbRoundednote, 3);

            var cbFeedback = new CheckBox() { VerticalAlignment = VerticalAlignment.Center, IsChecked = true,
                Content = "Show a sample solution as feedback in the moodle quiz review." };
            cbFeedback.Checked += cbFeedback_CheckedChanged;
            cbFeedback.Unchecked += cbFeedback_CheckedChanged;
            optionGrid.Children.Add(cbFeedback);
            Grid.SetRow(cbFeedback, 5);
            Grid.SetColumnSpan(cbFeedback, 3);

            var cbCommentfield = new CheckBox() { VerticalAlignment = VerticalAlignment.Center, IsChecked = true, 
                Content = "Show a text field for comments at the end of each problem." };
            cbCommentfield.Checked += cbCommentfield_CheckedChanged;
            cbCommentfield.Unchecked += cbCommentfield_CheckedChanged;
            optionGrid.Children.Add(cbCommentfield);
            Grid.SetRow(cbCommentfield, 6);
            Grid.SetColumnSpan(cbCommentfield, 3);

            var lblInstances = new TextBlock {
                VerticalAlignment = VerticalAlignment.Center, Text = "Instances number:"
            };
            optionGrid.Children.Add(lblInstances);
            Grid.SetRow(lblInstances, 7);
            
            var udInstances = new IntegerUpDown() { Minimum = 1, Maximum = 10000, Value = 500, 
                Margin = new Thickness(0, 2, 0, 2) };
            udInstances.ValueChanged += udInstances_ValueChanged;
            optionGrid.Children.Add(udInstances);
            Grid.SetRow(udInstances, 7);
            Grid.SetColumn(udInstances, 1);
            // Seeded to match the spinner's initial 500, since that value is set before
            // ValueChanged is subscribed.
            options["instances"] = 500;

            var lblProblems = new TextBlock {
                VerticalAlignment = VerticalAlignment.Center, Text = "Problems:"
            };
            optionGrid.Children.Add(lblProblems);
            Grid.SetRow(lblProblems, 8);

            // Filled only by SetOption("filepath"); until then the list is empty and "problems" is
            // absent.
            lstProblems = new ListView() { Margin = new Thickness(0, 2, 0, 0) };
            optionGrid.Children.Add(lstProblems);
            Grid.SetRow(lstProblems, 8);
            Grid.SetRowSpan(lstProblems, 2);
            Grid.SetColumn(lstProblems, 1);
            Grid.SetColumnSpan(lstProblems, 2);

            Content = optionGrid;
        }

        private void udInstances_ValueChanged(object sender, EventArgs e)
        {
            options["instances"] = ((IntegerUpDown)sender).Value;
        }

        private void cbCommentfield_CheckedChanged(object sender, RoutedEventArgs e)
        {
            options["commentfield"] = ((CheckBox)sender).IsChecked == true;
        }

        private void cbFeedback_CheckedChanged(object sender, RoutedEventArgs e)
        {
            options["feedback"] = ((CheckBox)sender).IsChecked == true;
        }

        private void cbRoundednote_CheckedChanged(object sender, RoutedEventArgs e)
        {
            options["roundednote"] = ((CheckBox)sender).IsChecked == true;
        }

        private void cbShuffletasks_CheckedChanged(object sender, RoutedEventArgs e)
        {
            options["shuffletasks"] = ((CheckBox)sender).IsChecked == true;
        }

        /// <summary>
        /// Also fires when the value is reset to 0 on uncheck, in which case the Remove that
        /// follows in cbGlobalDeduction_CheckedChanged clears the key again.
        /// </summary>
        private void udGlobalDeduction_ValueChanged(object sender, EventArgs e)
        {
            options["tfdeduction"] = ((IntegerUpDown)sender).Value;
        }

        /// <summary>
        /// Checking only enables the spinner; "tfdeduction" appears after its value changes, so
        /// enabling without editing adds no key.
        /// </summary>
        private void cbGlobalDeduction_CheckedChanged(object sender, RoutedEventArgs e)
        {
            udGlobalDeduction.IsEnabled = ((CheckBox)sender).IsChecked == true;
            if (udGlobalDeduction.IsEnabled == false)
            {
                udGlobalDeduction.Value = 0;
                if (options.ContainsKey("tfdeduction")) options.Remove("tfdeduction");
            }
        }

        private void udGlobalTolerance_ValueChanged(object sender, EventArgs e)
        {
            options["tolerance"] = ((DoubleUpDown)sender).Value;
        }

        private void cbGlobalTolerance_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // Unchecking resets the value before the Remove, so the key is gone even if the reset
            // raised ValueChanged and wrote it back.
            udGlobalTolerance.IsEnabled = ((CheckBox)sender).IsChecked == true;
            if (udGlobalTolerance.IsEnabled == false)
            {
                udGlobalTolerance.Value = 0.001;
                if (options.ContainsKey("tolerance")) options.Remove("tolerance");
            }
            else options["tolerance"] = udGlobalTolerance.Value;
        }

        private void cbFullexam_CheckedChanged(object sender, RoutedEventArgs e)
        {
            options["fullexam"] = ((CheckBox)sender).IsChecked == true;
        }

        /// <summary>
        /// Rebuilds the whole list from every check box on each toggle, keeping the checked names
        /// in list order.
        /// </summary>
        private void cbProblem_CheckedChange(object sender, RoutedEventArgs e)
        {
            var problems = new List<string>();
            foreach(CheckBox cb in lstProblems.Items)
            {
                if (cb.IsChecked == true)
                {
                    problems.Add(cb.Content as string);
                }
            }
            options["problems"] = problems.ToArray();
        }

        /// <summary>
        /// Every option, including "filepath", is still stored by the base call at the end.
        /// </summary>
        public override void SetOption(string name, object value)
        {
            if (name == "filepath")
            {
                // The caller must pass the path as a string; the folder is that file's directory.
                var currentFile = new FileInfo(value as string);
                var folder = new DirectoryInfo(currentFile.Directory.FullName);
                var problems = new List<string>();
                // Cleared so that a second "filepath" does not duplicate entries.
                lstProblems.Items.Clear();
                foreach (var file in folder.GetFiles("*.pro"))
                {
                    // Cutting the last four characters removes ".pro"; "stats.pro" gives "stats".
                    problems.Add(file.Name.Substring(0, file.Name.Length - 4));
                    var cb = new CheckBox() { Margin = new Thickness(2), Content = file.Name.Substring(0, file.Name.Length - 4), IsChecked = true };
                    cb.Checked += cbProblem_CheckedChange;
                    cb.Unchecked += cbProblem_CheckedChange;
                    lstProblems.Items.Add(cb);
                }
                // The .xmu names follow the .pro names, so "problems" lists them in that order,
                // and a name present with both extensions appears twice.
                foreach (var file in folder.GetFiles("*.xmu"))
                {
                    // Skips only the exam file itself, which must not list itself as a problem.
                    if (currentFile.FullName == file.FullName) continue;
                    problems.Add(file.Name.Substring(0, file.Name.Length - 4));
                    var cb = new CheckBox() { Margin = new Thickness(2), Content = file.Name.Substring(0, file.Name.Length - 4), IsChecked = true };
                    cb.Checked += cbProblem_CheckedChange;
                    cb.Unchecked += cbProblem_CheckedChange;
                    lstProblems.Items.Add(cb);
                }
                // Seeds the list with every found name, matching the boxes that all start checked.
                options["problems"] = problems.ToArray();
                // Both keys hold the exam file's name minus its last four characters, e.g.
                // "final.xmu" gives "final".
                options["examfilename"] = currentFile.Name.Substring(0, currentFile.Name.Length - 4);
                options["examfoldername"] = currentFile.Name.Substring(0, currentFile.Name.Length - 4);
            }
            base.SetOption(name, value);
        }
    }
}
