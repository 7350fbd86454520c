// Stand-in for AvalonEdit written for this project: the editing surface, a WPF TextBox kept in step
// with a TextDocument.
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Indentation;
using ICSharpCode.AvalonEdit.Rendering;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ICSharpCode.AvalonEdit.Editing
{
    /// <summary>
    /// A TextBox whose text mirrors Document. Document edits are applied to the box as single
    /// replacements (so the box can undo them); edits in the box are copied into the document.
    /// The two flags stop each direction from echoing back.
    /// </summary>
    public class TextArea : TextBox
    {
        private bool fromBox;
        private bool toBox;
        /// <summary>
        /// Set when a TextEntering handler dropped the text, so no TextEntered follows.
        /// </summary>
        private bool dropped;

        public TextArea()
        {
            Document = new TextDocument();
            Caret = new Caret(this);
            Selection = new Selection(this);
            AcceptsReturn = true;
            AcceptsTab = true;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            FontFamily = new FontFamily("Consolas");
            IsInactiveSelectionHighlightEnabled = true;
            Document.Changed += Document_Changed;
            PreviewTextInput += (sender, e) =>
            {
                TextEntering?.Invoke(this, e);
                dropped = e.Handled;
            };
            // The box inserts the text in its class handler, so this runs afterwards.
            AddHandler(TextInputEvent, new TextCompositionEventHandler((sender, e) =>
            {
                if (!dropped)
                    TextEntered?.Invoke(this, e);
                dropped = false;
            }), true);
        }

        public TextDocument Document { get; }
        public Caret Caret { get; }
        public Selection Selection { get; }
        public IIndentationStrategy IndentationStrategy { get; set; }
        internal TextEditorOptions Options { get; set; } = new TextEditorOptions();

        /// <summary>
        /// Raised before typed text is inserted; setting Handled drops it.
        /// </summary>
        public event TextCompositionEventHandler TextEntering;
        /// <summary>
        /// Raised after typed text was inserted.
        /// </summary>
        public event TextCompositionEventHandler TextEntered;
        /// <summary>
        /// Sees every key before the box does. The completion window listens here.
        /// </summary>
        internal event KeyEventHandler KeyIntercept;

        private void Document_Changed(object sender, DocumentChangeEventArgs e)
        {
            if (fromBox)
                return;
            int start = Shift(SelectionStart, e);
            int end = Shift(SelectionStart + SelectionLength, e);
            toBox = true;
            try
            {
                Select(e.Offset, e.RemovalLength);
                SelectedText = e.InsertedText;
                Select(start, end - start);
            }
            finally
            {
                toBox = false;
            }
            Caret.RaisePositionChanged();
        }

        /// <summary>
        /// Where a position ends up after the change: before it stays, after it moves by the length
        /// difference, inside the removed part goes to the end of the inserted text.
        /// </summary>
        private static int Shift(int position, DocumentChangeEventArgs e)
        {
            if (position < e.Offset)
                return position;
            if (position >= e.Offset + e.RemovalLength)
                return position + e.InsertionLength - e.RemovalLength;
            return e.Offset + e.InsertionLength;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (!toBox)
            {
                fromBox = true;
                try
                {
                    Document.Text = Text;
                }
                finally
                {
                    fromBox = false;
                }
                Caret.RaisePositionChanged();
            }
            base.OnTextChanged(e);
        }

        protected override void OnSelectionChanged(RoutedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (!toBox)
                Caret.RaisePositionChanged();
        }

        /// <summary>
        /// Enter goes through the indentation strategy and Tab honours ConvertTabsToSpaces; each is
        /// one undo step.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            KeyIntercept?.Invoke(this, e);
            if (e.Handled || IsReadOnly || Keyboard.Modifiers != ModifierKeys.None)
                return;
            if (e.Key == Key.Return && IndentationStrategy != null)
            {
                BeginChange();
                Document.Replace(SelectionStart, SelectionLength, Environment.NewLine);
                IndentationStrategy.IndentLine(Document, Document.GetLineByOffset(SelectionStart));
                EndChange();
                e.Handled = true;
            }
            else if (e.Key == Key.Tab && Options.ConvertTabsToSpaces)
            {
                Document.Replace(SelectionStart, SelectionLength, new string(' ', 4 - (Caret.Column - 1) % 4));
                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// The caret of a TextArea. Line and Column are 1-based.
    /// </summary>
    public sealed class Caret
    {
        private readonly TextArea textArea;

        internal Caret(TextArea textArea)
        {
            this.textArea = textArea;
        }

        public event EventHandler PositionChanged;

        public int Offset
        {
            get => Math.Min(textArea.CaretIndex, textArea.Document.TextLength);
            set => textArea.Select(Math.Max(0, Math.Min(value, textArea.Document.TextLength)), 0);
        }

        public TextLocation Location
        {
            get => textArea.Document.GetLocation(Offset);
            set => Offset = textArea.Document.GetOffset(value);
        }

        public int Line
        {
            get => Location.Line;
            set => Location = new TextLocation(value, Column);
        }

        public int Column => Location.Column;

        internal void RaisePositionChanged() => PositionChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The selection of a TextArea, always running forward from StartPosition to EndPosition.
    /// </summary>
    public sealed class Selection
    {
        private readonly TextArea textArea;

        internal Selection(TextArea textArea)
        {
            this.textArea = textArea;
        }

        public int Length => textArea.SelectionLength;

        public TextViewPosition StartPosition => new TextViewPosition(textArea.Document.GetLocation(textArea.SelectionStart));

        public TextViewPosition EndPosition => new TextViewPosition(textArea.Document.GetLocation(textArea.SelectionStart + textArea.SelectionLength));
    }
}
