// Stand-in for AvalonEdit written for this project: a small completion popup at the caret.
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    /// <summary>
    /// One entry of a completion list. Complete replaces the typed segment with the entry.
    /// </summary>
    public interface ICompletionData
    {
        string Text { get; }
        object Content { get; }
        void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs);
    }

    /// <summary>
    /// Lists the entries by Content. Its items cannot take focus, so the keys stay in the text area.
    /// </summary>
    public class CompletionList : ListBox
    {
        internal Action<EventArgs> InsertionRequested;

        public CompletionList()
        {
            ItemsSource = CompletionData;
            DisplayMemberPath = "Content";
            MinWidth = 160;
            MaxHeight = 200;
            Focusable = false;
            var style = new Style(typeof(ListBoxItem));
            style.Setters.Add(new Setter(FocusableProperty, false));
            ItemContainerStyle = style;
        }

        public IList<ICompletionData> CompletionData { get; } = new ObservableCollection<ICompletionData>();

        /// <summary>
        /// Closes the window and lets the selected entry complete with the given event.
        /// </summary>
        public void RequestInsertion(EventArgs e) => InsertionRequested?.Invoke(e);
    }

    /// <summary>
    /// Opens below the caret. The text typed after the caret offset at creation filters the list
    /// by prefix; the window closes when nothing matches, the caret moves before that offset,
    /// on Escape, on insertion, or on a click elsewhere. Up and Down move the selection.
    /// </summary>
    public class CompletionWindow : Popup
    {
        private readonly TextArea textArea;
        private readonly int startOffset;

        public CompletionWindow(TextArea textArea)
        {
            this.textArea = textArea;
            startOffset = textArea.Caret.Offset;
            CompletionList.InsertionRequested = Insert;
            Child = CompletionList;
            StaysOpen = false;
            PlacementTarget = textArea;
            Placement = PlacementMode.Bottom;
            textArea.UpdateLayout();
            PlacementRectangle = textArea.GetRectFromCharacterIndex(startOffset);
        }

        public CompletionList CompletionList { get; } = new CompletionList();

        public void Show()
        {
            textArea.KeyIntercept += TextArea_KeyIntercept;
            textArea.SelectionChanged += TextArea_SelectionChanged;
            IsOpen = true;
            Filter();
        }

        /// <summary>
        /// Unhooks from the text area before closing, so nothing reaches a closed window.
        /// </summary>
        private void Close()
        {
            Unhook();
            IsOpen = false;
        }

        protected override void OnClosed(EventArgs e)
        {
            Unhook();
            base.OnClosed(e);
        }

        private void Unhook()
        {
            textArea.KeyIntercept -= TextArea_KeyIntercept;
            textArea.SelectionChanged -= TextArea_SelectionChanged;
        }

        private void Insert(EventArgs e)
        {
            var item = CompletionList.SelectedItem as ICompletionData;
            int end = Math.Max(startOffset, textArea.Caret.Offset);
            Close();
            item?.Complete(textArea, new TextSegment(startOffset, end - startOffset), e);
        }

        /// <summary>
        /// Reads the text box rather than the document, which may not have caught up yet.
        /// </summary>
        private void Filter()
        {
            int caret = textArea.CaretIndex;
            if (caret < startOffset)
            {
                Close();
                return;
            }
            string typed = textArea.Text.Substring(startOffset, caret - startOffset);
            CompletionList.Items.Filter = o => ((ICompletionData)o).Text.StartsWith(typed, StringComparison.OrdinalIgnoreCase);
            if (CompletionList.Items.Count == 0)
                Close();
            else if (CompletionList.SelectedIndex < 0)
                CompletionList.SelectedIndex = 0;
        }

        private void TextArea_SelectionChanged(object sender, RoutedEventArgs e) => Filter();

        private void TextArea_KeyIntercept(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                case Key.Down:
                    int index = CompletionList.SelectedIndex + (e.Key == Key.Up ? -1 : 1);
                    if (index >= 0 && index < CompletionList.Items.Count)
                    {
                        CompletionList.SelectedIndex = index;
                        CompletionList.ScrollIntoView(CompletionList.SelectedItem);
                    }
                    e.Handled = true;
                    break;
                case Key.Return:
                    CompletionList.RequestInsertion(e);
                    break;
                case Key.Escape:
                    Close();
                    e.Handled = true;
                    break;
            }
        }
    }
}
