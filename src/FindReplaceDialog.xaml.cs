using ICSharpCode.AvalonEdit;
using System.Text.RegularExpressions;
using System.Windows;

namespace LorraRex
{
    /// <summary>
    /// Interaction logic for FindReplaceDialog.xaml
    /// </summary>
    public partial class FindReplaceDialog : Window
    {
        /// <summary>
        /// The open dialog, or null; there is at most one.
        /// </summary>
        private static FindReplaceDialog dialog;

        /// <summary>
        /// The editor that is searched.
        /// </summary>
        private TextEditor editor;

        private FindReplaceDialog()
        {
            Icon = App.GetIcon();
            InitializeComponent();
        }

        /// <summary>
        /// Shows the modeless find and replace window for the editor, opening it if it is not
        /// open yet.
        /// </summary>
        /// <param name="editor">The editor to search in</param>
        public static void ShowForReplace(TextEditor editor)
        {
            if (dialog == null)
            {
                dialog = new FindReplaceDialog() { Owner = Window.GetWindow(editor) };
                dialog.Closed += (sender, e) => dialog = null;
                dialog.Show();
            }
            dialog.editor = editor;
            dialog.Activate();
            dialog.tbFind.Focus();
        }

        /// <summary>
        /// Matches the find text literally, ignoring case unless match case is checked.
        /// </summary>
        private Regex CreateRegex(string prefix = "", string suffix = "")
        {
            return new Regex(prefix + Regex.Escape(tbFind.Text) + suffix, cbMatchCase.IsChecked == true ? RegexOptions.None : RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Selects the next match after the selection, continuing from the start of the text, and
        /// scrolls to it.
        /// </summary>
        private void FindNext()
        {
            if (tbFind.Text.Length == 0) return;
            Regex regex = CreateRegex();
            string text = editor.Text;
            Match m = regex.Match(text, editor.SelectionStart + editor.SelectionLength);
            if (!m.Success) m = regex.Match(text);
            if (!m.Success)
            {
                MessageBox.Show(this, "\"" + tbFind.Text + "\" was not found.", Title, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            editor.Select(m.Index, m.Length);
            editor.ScrollToLine(editor.Document.GetLineByOffset(m.Index).LineNumber);
        }

        /// <summary>
        /// Finds the next match.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonFindNext_Click(object sender, RoutedEventArgs e)
        {
            FindNext();
        }

        /// <summary>
        /// Replaces the selection when it is a match, then finds the next match.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonReplace_Click(object sender, RoutedEventArgs e)
        {
            if (tbFind.Text.Length == 0) return;
            if (CreateRegex(@"\A", @"\z").IsMatch(editor.SelectedText))
            {
                int start = editor.SelectionStart;
                editor.Document.Replace(start, editor.SelectionLength, tbReplace.Text);
                editor.Select(start + tbReplace.Text.Length, 0);
            }
            FindNext();
        }

        /// <summary>
        /// Replaces every match in the text.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonReplaceAll_Click(object sender, RoutedEventArgs e)
        {
            if (tbFind.Text.Length == 0) return;
            int count = 0;
            string text = CreateRegex().Replace(editor.Text, m =>
            {
                count++;
                return tbReplace.Text;
            });
            if (count > 0) editor.Document.Text = text;
            MessageBox.Show(this, count + " occurrence(s) replaced.", Title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Closes the window; being modeless, it has no dialog result.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
