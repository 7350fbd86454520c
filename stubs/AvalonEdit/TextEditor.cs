// Stand-in for AvalonEdit written for this project: the editor control around a TextArea.
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
    /// <summary>
    /// Shows its TextArea in a DockPanel (the search panel docks on top of it). The TextArea
    /// inherits FontSize and sets its own font family, Consolas.
    /// </summary>
    public class TextEditor : ContentControl
    {
        /// <summary>
        /// The encoding found by Load, used again by Save.
        /// </summary>
        private Encoding encoding = new UTF8Encoding(false);

        public TextEditor()
        {
            Focusable = false;
            IsTabStop = false;
            var panel = new DockPanel();
            panel.Children.Add(TextArea);
            Content = panel;
        }

        public TextArea TextArea { get; } = new TextArea();

        public TextDocument Document => TextArea.Document;

        public TextEditorOptions Options
        {
            get => TextArea.Options;
            set => TextArea.Options = value;
        }

        /// <summary>
        /// Kept only; no line number gutter is drawn.
        /// </summary>
        public bool ShowLineNumbers { get; set; }

        public bool WordWrap
        {
            get => TextArea.TextWrapping == TextWrapping.Wrap;
            set
            {
                TextArea.TextWrapping = value ? TextWrapping.Wrap : TextWrapping.NoWrap;
                TextArea.HorizontalScrollBarVisibility = value ? ScrollBarVisibility.Disabled : ScrollBarVisibility.Auto;
            }
        }

        /// <summary>
        /// Kept only; the text is not coloured.
        /// </summary>
        public IHighlightingDefinition SyntaxHighlighting { get; set; }

        public string Text
        {
            get => Document.Text;
            set => Document.Text = value;
        }

        public int SelectionStart => TextArea.SelectionStart;

        public int SelectionLength => TextArea.SelectionLength;

        public string SelectedText => TextArea.SelectedText;

        /// <summary>
        /// Selects the range and scrolls its first line into view.
        /// </summary>
        public void Select(int start, int length)
        {
            TextArea.Select(start, length);
            ScrollToLine(Document.GetLocation(start).Line);
        }

        /// <summary>
        /// Reads the file, recognising a byte order mark and otherwise taking UTF-8 where the bytes
        /// are valid UTF-8, else the system's ANSI code page, and starts a fresh undo history with
        /// the caret at the start.
        /// </summary>
        public void Load(string fileName)
        {
            byte[] bytes = File.ReadAllBytes(fileName);
            Encoding fallback = new UTF8Encoding(false);
            try
            {
                new UTF8Encoding(false, true).GetCharCount(bytes);
            }
            catch (DecoderFallbackException)
            {
                fallback = Encoding.Default;
            }
            using (var reader = new StreamReader(new MemoryStream(bytes), fallback, true))
            {
                Document.Text = reader.ReadToEnd();
                encoding = reader.CurrentEncoding;
            }
            TextArea.IsUndoEnabled = false;
            TextArea.IsUndoEnabled = true;
            TextArea.Select(0, 0);
        }

        public void Save(string fileName)
        {
            File.WriteAllText(fileName, Document.Text, encoding);
        }

        public bool Undo() => TextArea.Undo();

        public bool Redo() => TextArea.Redo();

        public void Copy() => TextArea.Copy();

        public void Paste() => TextArea.Paste();

        public void Cut() => TextArea.Cut();

        /// <summary>
        /// Takes a 1-based document line. Does nothing before the text box has laid out its text.
        /// </summary>
        public void ScrollToLine(int line)
        {
            int index = TextArea.GetLineIndexFromCharacterIndex(Document.GetOffset(line, 1));
            if (index >= 0)
                TextArea.ScrollToLine(index);
        }
    }

    /// <summary>
    /// Editor settings. Only ConvertTabsToSpaces changes behaviour here; the others are kept for
    /// the settings dialog.
    /// </summary>
    public class TextEditorOptions
    {
        public TextEditorOptions()
        {
        }

        public TextEditorOptions(TextEditorOptions options)
        {
            foreach (PropertyInfo property in typeof(TextEditorOptions).GetProperties())
                property.SetValue(this, property.GetValue(options));
        }

        public bool ShowColumnRuler { get; set; }
        public bool ShowEndOfLine { get; set; }
        public bool ConvertTabsToSpaces { get; set; }
        public bool HighlightCurrentLine { get; set; }
        public bool EnableRectangularSelection { get; set; } = true;
        public bool EnableTextDragDrop { get; set; } = true;
        public bool ShowTabs { get; set; }
        public bool EnableHyperlinks { get; set; } = true;
        public bool ShowSpaces { get; set; }
        public bool EnableEmailHyperlinks { get; set; } = true;
    }
}
