// Stand-in for AvalonEdit written for this project: a find bar docked above the editor.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ICSharpCode.AvalonEdit.Search
{
    /// <summary>
    /// A hidden bar with a text box, opened by Open or by Ctrl+F in the editor. Enter finds the
    /// next match, ignoring case and wrapping around; Escape hides the bar and returns to the text.
    /// </summary>
    public class SearchPanel : DockPanel
    {
        private readonly TextEditor editor;
        private readonly TextBox box = new TextBox { Margin = new Thickness(2) };

        private SearchPanel(TextEditor editor)
        {
            this.editor = editor;
            Visibility = Visibility.Collapsed;
            var label = new TextBlock { Text = "Find:", Margin = new Thickness(4, 2, 2, 2), VerticalAlignment = VerticalAlignment.Center };
            SetDock(label, Dock.Left);
            Children.Add(label);
            Children.Add(box);
            box.PreviewKeyDown += Box_PreviewKeyDown;
        }

        public static SearchPanel Install(TextEditor editor)
        {
            var panel = new SearchPanel(editor);
            SetDock(panel, Dock.Top);
            ((DockPanel)editor.Content).Children.Insert(0, panel);
            editor.PreviewKeyDown += (sender, e) =>
            {
                if (e.Key == Key.F && Keyboard.Modifiers == ModifierKeys.Control)
                {
                    panel.Open();
                    e.Handled = true;
                }
            };
            return panel;
        }

        /// <summary>
        /// Shows the bar with the selected text (when it is one line) as the search text.
        /// </summary>
        public void Open()
        {
            string selected = editor.SelectedText;
            if (selected.Length > 0 && selected.IndexOfAny(new[] { '\r', '\n' }) < 0)
                box.Text = selected;
            Visibility = Visibility.Visible;
            box.SelectAll();
            // Waits for the layout pass that makes the bar visible.
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => box.Focus()));
        }

        private void Box_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Find();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                Visibility = Visibility.Collapsed;
                editor.TextArea.Focus();
                e.Handled = true;
            }
        }

        private void Find()
        {
            string text = editor.Text, find = box.Text;
            if (find.Length == 0)
                return;
            int index = text.IndexOf(find, editor.SelectionStart + editor.SelectionLength, StringComparison.OrdinalIgnoreCase);
            if (index < 0)
                index = text.IndexOf(find, StringComparison.OrdinalIgnoreCase);
            if (index >= 0)
                editor.Select(index, find.Length);
        }
    }
}
