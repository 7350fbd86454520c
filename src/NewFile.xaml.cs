/*
 * Builds a wizard that creates a new question file. Page1 lists one radio button per ProblemType
 * property plus three buttons that cannot be created, proposes a default name and limits where the
 * file may be saved. Checking a type decides whether an options page sits between Page1 and
 * LastPage, and keeps selected_type and pageOptions current for the other handlers. On finish, the
 * name, path and flags go into a dictionary, the selected type's template turns it into text, and
 * that text is written to the chosen path, which Result then describes.
 */
using DocumentFormat.OpenXml;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LorraRex
{
    /// <summary>
    /// Interaction logic for NewFile.xaml
    /// </summary>
    public partial class NewFile : Window
    {
        /// <summary>
        /// Type whose radio button is checked; its DocumentName forms the default name and its
        /// Template produces the file content on finish.
        /// </summary>
        ProblemType selected_type;
        /// <summary>
        /// Appended to default names such as "New &lt;DocumentName&gt; 5", so an untouched default
        /// name can be recognised later and replaced.
        /// </summary>
        uint uid;
        /// <summary>
        /// Options page instance for the selected type, or null when that type has no options; when
        /// set, it supplies the dictionary passed to the template.
        /// </summary>
        ProblemTypeOptions pageOptions;

        /// <summary>
        /// Initializes the new file dialog
        /// </summary>
        /// <param name="id">Unique id of the file</param>
        public NewFile(uint id)
        {
            this.uid = id;
            Icon = App.GetIcon();
            Result = null;
            InitializeComponent();
            RadioButton embedded = null;

            // Each public property of ProblemType whose own type is ProblemType becomes a choice,
            // resolved by passing the property name to ProblemType.Parse.
            foreach (PropertyInfo pi in typeof(ProblemType).GetProperties())
            {
                if (pi.PropertyType == typeof(ProblemType))
                {
                    ProblemType pt = ProblemType.Parse(pi.Name);

                    RadioButton rb = new RadioButton()
                    {
                        GroupName = "ProblemType",
                        Tag = pt,
                        Content = new TextBlock()
                        {
                            Text = pt.Name + ": " + pt.TypeDescription,
                            TextWrapping = TextWrapping.Wrap,
                        },
                        IsChecked = false,
                        Margin = new Thickness(4)
                    };

                    // The embedded type starts checked. rbType_Checked is called directly because
                    // the Checked handler is attached only below, so setting IsChecked here raises
                    // no handler. The button is kept so the other choices can fall back to it.
                    if (pt.Name == "embedded")
                    {
                        embedded = rb;
                        rb.IsChecked = true;
                        selected_type = pt;
                        rbType_Checked(rb, null);
                    }

                    rb.Checked += rbType_Checked;
                    docTypes.Children.Add(rb);
                }
            }

            //Pro
            foreach (string str in
                new string[] { "KPrime: Creates a kprime true-false task.",
                                "order: Creates an ordering task.",
                                "assignment: Creates a mapping task." })
            {
                // Each of these choices shows an icon next to its description in a horizontal row.
                StackPanel sp = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Horizontal };
                sp.Children.Add(new Image() { Width = 30, Height = 20, Source = new BitmapImage(new Uri("pack://application:,,,/examU;component/Resources/pro.png")), Stretch = Stretch.Uniform, StretchDirection = StretchDirection.Both, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Center });
                sp.Children.Add(new TextBlock() { Text = str, TextWrapping = TextWrapping.Wrap });

                // A null Tag marks a choice that cannot be created: Wizard_PageChanged skips null
                // tags, and rbType_Checked is never attached to these buttons, so its cast never
                // sees null.
                RadioButton rb = new RadioButton()
                {
                    GroupName = "ProblemType",
                    Tag = null,
                    Content = sp,
                    IsChecked = false,
                    Margin = new Thickness(4)
                };

                // Checking this choice shows a message and opens a web page. It then re-checks the
                // embedded button, which runs rbType_Checked, so selected_type and the page chain
                // follow the embedded type again.
                rb.Checked += (s, e) =>
                {
                    MessageBox.Show("This task type is only available in the Pro version.",
                        "Task type not available", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    Process.Start("https://www.pro-edition.example");
                    embedded.IsChecked = true;
                };

                docTypes.Children.Add(rb);
            }

            // Escape cancels the dialog just like the cancel button.
            this.KeyUp += (sender, args) => {
                if (args.Key == System.Windows.Input.Key.Escape)
                {
                    DialogResult = false;
                    Close();
                }
            };

        }

        /// <summary>
        /// Gets the recently created file's information
        /// </summary>
        public FileInfo Result
        {
            get;
            private set;
        }

        /// <summary>
        /// Event is fired when the wizard page is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Wizard_PageChanged(object sender, RoutedEventArgs e)
        {
            // On Page1, the default name of every creatable type is built with the current uid. If
            // the name box is empty or still holds one of these defaults, it is reset to the
            // default of the selected type. Example: with uid 3, switching types turns "New A 3"
            // into "New B 3", while a name the user typed stays.
            if (wizard.SelectedPage.Name == "Page1")
            {
                List<string> names = new List<string>();
                for (int i = 0; i < this.docTypes.Children.Count; i++)
                {
                    if (docTypes.Children[i].GetType() == typeof(RadioButton))
                        if (((RadioButton)docTypes.Children[i]).Tag != null)
                            names.Add("New " + ((ProblemType)((RadioButton)docTypes.Children[i]).Tag).DocumentName + " " + uid.ToString());
                }

                if (string.IsNullOrEmpty(tbName.Text) || names.Contains(tbName.Text))
                    tbName.Text = "New " + selected_type.DocumentName + " " + uid.ToString();
            }

            // Page2 takes its Name from the options page, so this branch runs only when that name
            // is "ProblemOptions". It copies the current name and path into the options, and
            // GetOptions then returns them on finish.
            if (wizard.SelectedPage.Name == "ProblemOptions")
            {
                pageOptions?.SetOption("name", tbName.Text.Trim());
                pageOptions?.SetOption("filepath", tbFilePath.Text.Trim());
            }
        }

        /// <summary>
        /// Apply different UI settings on page depending on selected problem type.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void rbType_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            selected_type = (ProblemType)rb.Tag;
            if (selected_type.Options != null)
            {
                // A fresh instance of the options' runtime type is made on every selection, so
                // values entered for an earlier choice do not carry over. The options type needs a
                // public parameterless constructor.
                pageOptions = (ProblemTypeOptions)Activator.CreateInstance(selected_type.Options.GetType());
                Page2.Content = pageOptions;
                Page2.Title = pageOptions.Title;
                Page2.Description = pageOptions.Description;
                Page2.PageType = pageOptions.PageType;
                // Wizard_PageChanged matches on this Name to decide when to push the name and path
                // into the options.
                Page2.Name = pageOptions.Name;

                // Page2 is placed between Page1 and LastPage in both directions, so Back and Next
                // both pass through it.
                Page1.NextPage = Page2;
                Page2.PreviousPage = Page1;
                Page2.NextPage = LastPage;
                LastPage.PreviousPage = Page2;
            }
            else
            {
                // Without options, Page1 leads straight to LastPage, and Wizard_Finish_Click
                // builds the dictionary from the text boxes instead.
                pageOptions = null;
                Page1.NextPage = LastPage;
                LastPage.PreviousPage = Page1;
            }
        }

        /// <summary>
        /// Event is fired when the finish button is clicked. Writes the questin template file.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Wizard_Finish_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Dictionary<string, object> dict = new Dictionary<string, object>();

                // With an options page, its dictionary already holds name and filepath, pushed
                // there on entering that page.
                if (pageOptions != null)
                {
                    dict = pageOptions.GetOptions();
                }
                else
                {
                    dict.Add("name", tbName.Text.Trim());
                    dict.Add("filepath", tbFilePath.Text.Trim());
                }

                // The indexer is used instead of Add, so a key the options already supplied is
                // replaced rather than raising a duplicate-key exception.
                if (cbMatlab.IsChecked == true)
                {
                    dict["matlab"] = true;
                }

                if (rbLangDe.IsChecked == true)
                {
                    dict["language"] = "german";
                }

                if (rbLangDeEn.IsChecked == true)
                {
                    dict["language"] = "genglish";
                }

                // Any exception from the template or the write is caught below. A message is shown
                // and the dialog stays open with no Result.
                File.WriteAllText(tbFilePath.Text, selected_type.Template.GetFile(dict));
                Result = new FileInfo(tbFilePath.Text);

                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not write file " + tbFilePath.Text + "!\n" + ex.Message, "Write error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Event is fired when the cancel button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Wizard_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Event is fired when the browse button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog;
            bool allowed = false;
            // The save dialog is reopened as long as the user picks a path under the application
            // folder or the Python path and then answers Yes. Cancelling the save dialog returns
            // without changing anything.
            do
            {
                dialog = new SaveFileDialog()
                {
                    AddExtension = true,
                    CheckPathExists = true,
                    DefaultExt = ".xmu",
                    FileName = tbName.Text.Replace("/", "-").Replace("\\", "") + ".xmu",
                    Filter = "ZALSADEX file|*.xmu",
                    FilterIndex = 1,
                    OverwritePrompt = true,
                    Title = "Save file as",
                    ValidateNames = true
                };

                if (dialog.ShowDialog() == true)
                {
                    // A path counts as allowed only if it starts with neither of the two folder
                    // paths.
                    if (!dialog.FileName.StartsWith(App.GetFolder()) && !dialog.FileName.StartsWith(Python.GetPythonPath()))
                    {
                        allowed = true;
                        break;
                    }
                }
                else
                {
                    return;
                }
            } while (MessageBox.Show("The file cannot be saved in this directory. Do you want to select another location?", "Forbidden storage location", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes);

            // Reached with allowed false when the user answered No after choosing a forbidden
            // location.
            if (!allowed)
                return;

            tbFilePath.Text = dialog.FileName;

            // The name follows the chosen file name only while it still equals the default, so a
            // name the user typed is kept.
            if (tbName.Text == "New " + selected_type.DocumentName + " " + uid.ToString())
                tbName.Text = Path.GetFileNameWithoutExtension(dialog.FileName).Replace("/", "-");
        }

        /// <summary>
        /// Called when the text in one textbox changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tb_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Next stays disabled until both the path and the name are filled in; a name made only
            // of whitespace counts as empty.
            Page1.CanSelectNextPage = !(string.IsNullOrEmpty(tbFilePath.Text)
                                        || string.IsNullOrEmpty(tbName.Text)
                                        || string.IsNullOrWhiteSpace(tbName.Text));
        }

        /// <summary>
        /// Sets a simple assible snippet into a code.
        /// </summary>
        /// <param name="code">The code in which the snippet will be replaced/inserted</param>
        /// <param name="start">Text to identify start of snippet e.g. assembly</param>
        /// <param name="end">Text to identify the end of snippet</param>
        /// <param name="value">The value of the snippet</param>
        /// <returns></returns>
        private string SetSimpleBlock(string code, string start, string end, string value)
        {
            int block_start, block_end;
            block_start = code.IndexOf(start);
            block_end = code.IndexOf(end);

            string text = string.IsNullOrEmpty(value) ? string.Empty : "\t" + start + "\n\t\t" + value + "\n\t" + end + "\n";

            if (block_start < 0 || block_end < 0 || block_end <= block_start)
            {
                if (!string.IsNullOrEmpty(text))
                {
                    int first = code.IndexOf('\n');
                    return code.Substring(0, first + 1) + text + code.Substring(first + 1);
                }
                else
                    return code;
            }
            else
                return code.Substring(0, block_start) + text.Trim() + code.Substring(block_end + end.Length);
        }
    }
}
