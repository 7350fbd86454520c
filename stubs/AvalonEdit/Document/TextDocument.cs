// Stand-in for AvalonEdit written for this project: a plain-C# text document with lines and offsets.
using System;
using System.Collections.Generic;

namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>
    /// A range of text given by its start offset and length.
    /// </summary>
    public interface ISegment
    {
        int Offset { get; }
        int Length { get; }
        int EndOffset { get; }
    }

    /// <summary>
    /// Anything that exposes a whole text.
    /// </summary>
    public interface ITextSource
    {
        string Text { get; }
    }

    /// <summary>
    /// A 1-based line and column.
    /// </summary>
    public struct TextLocation
    {
        public TextLocation(int line, int column)
        {
            Line = line;
            Column = column;
        }

        public int Line { get; }
        public int Column { get; }
    }

    /// <summary>
    /// A snapshot of one line. Length and EndOffset leave out the line break.
    /// </summary>
    public sealed class DocumentLine : ISegment
    {
        internal DocumentLine(int lineNumber, int offset, int length)
        {
            LineNumber = lineNumber;
            Offset = offset;
            Length = length;
        }

        public int LineNumber { get; }
        public int Offset { get; }
        public int Length { get; }
        public int EndOffset => Offset + Length;
    }

    internal sealed class TextSegment : ISegment
    {
        public TextSegment(int offset, int length)
        {
            Offset = offset;
            Length = length;
        }

        public int Offset { get; }
        public int Length { get; }
        public int EndOffset => Offset + Length;
    }

    /// <summary>
    /// Describes one replacement: RemovedText at Offset was replaced by InsertedText.
    /// </summary>
    public class DocumentChangeEventArgs : EventArgs
    {
        public DocumentChangeEventArgs(int offset, string removedText, string insertedText)
        {
            Offset = offset;
            RemovedText = removedText;
            InsertedText = insertedText;
        }

        public int Offset { get; }
        public string RemovedText { get; }
        public string InsertedText { get; }
        public int RemovalLength => RemovedText.Length;
        public int InsertionLength => InsertedText.Length;
    }

    /// <summary>
    /// Holds the text and raises Changed after every edit. Lines end at "\r\n", "\n" or "\r";
    /// their start offsets are recomputed lazily after a change.
    /// </summary>
    public sealed class TextDocument : ITextSource
    {
        private string text = "";
        private List<int> lineStarts;

        public event EventHandler<DocumentChangeEventArgs> Changed;

        /// <summary>
        /// Setting the text replaces only the part between the common prefix and suffix of the old
        /// and new text, so an unchanged text raises no Changed event. The part is widened so that
        /// it neither starts nor ends between "\r" and "\n" or inside a surrogate pair, where the
        /// TextBox cannot place a position.
        /// </summary>
        public string Text
        {
            get => text;
            set
            {
                value = value ?? "";
                int prefix = 0, max = Math.Min(text.Length, value.Length);
                while (prefix < max && text[prefix] == value[prefix])
                    prefix++;
                int suffix = 0;
                while (suffix < max - prefix && text[text.Length - 1 - suffix] == value[value.Length - 1 - suffix])
                    suffix++;
                if (prefix + suffix == text.Length && text.Length == value.Length)
                    return;
                while (Splits(text, prefix))
                    prefix--;
                while (Splits(text, text.Length - suffix))
                    suffix--;
                Replace(prefix, text.Length - prefix - suffix, value.Substring(prefix, value.Length - prefix - suffix));
            }
        }

        /// <summary>
        /// Whether the position lies between "\r" and "\n" or between the halves of a surrogate pair.
        /// </summary>
        private static bool Splits(string s, int position) =>
            position > 0 && position < s.Length && ((s[position - 1] == '\r' && s[position] == '\n') || char.IsSurrogatePair(s[position - 1], s[position]));

        public int TextLength => text.Length;

        public int LineCount => LineStarts.Count;

        private List<int> LineStarts
        {
            get
            {
                if (lineStarts == null)
                {
                    lineStarts = new List<int> { 0 };
                    for (int i = 0; i < text.Length; i++)
                    {
                        if (text[i] == '\n' || (text[i] == '\r' && (i + 1 == text.Length || text[i + 1] != '\n')))
                            lineStarts.Add(i + 1);
                    }
                }
                return lineStarts;
            }
        }

        public void Insert(int offset, string text) => Replace(offset, 0, text);

        public void Replace(ISegment segment, string text) => Replace(segment.Offset, segment.Length, text);

        public void Replace(int offset, int length, string newText)
        {
            if (offset < 0 || length < 0 || offset + length > text.Length)
                throw new ArgumentOutOfRangeException(nameof(offset));
            newText = newText ?? "";
            string removed = text.Substring(offset, length);
            text = text.Substring(0, offset) + newText + text.Substring(offset + length);
            lineStarts = null;
            Changed?.Invoke(this, new DocumentChangeEventArgs(offset, removed, newText));
        }

        public string GetText(int offset, int length) => text.Substring(offset, length);

        public string GetText(ISegment segment) => GetText(segment.Offset, segment.Length);

        /// <summary>
        /// Numbers outside 1..LineCount throw.
        /// </summary>
        public DocumentLine GetLineByNumber(int number)
        {
            List<int> starts = LineStarts;
            if (number < 1 || number > starts.Count)
                throw new ArgumentOutOfRangeException(nameof(number));
            int start = starts[number - 1];
            int end = text.Length;
            if (number < starts.Count)
            {
                end = starts[number] - 1;
                if (text[end] == '\n' && end > start && text[end - 1] == '\r')
                    end--;
            }
            return new DocumentLine(number, start, end - start);
        }

        /// <summary>
        /// The offset is clamped to 0..TextLength; a line break belongs to the line it ends.
        /// </summary>
        public DocumentLine GetLineByOffset(int offset)
        {
            offset = Math.Max(0, Math.Min(offset, text.Length));
            int index = LineStarts.BinarySearch(offset);
            return GetLineByNumber(index >= 0 ? index + 1 : ~index);
        }

        public TextLocation GetLocation(int offset)
        {
            offset = Math.Max(0, Math.Min(offset, text.Length));
            DocumentLine line = GetLineByOffset(offset);
            return new TextLocation(line.LineNumber, offset - line.Offset + 1);
        }

        /// <summary>
        /// The line and column are clamped into the document.
        /// </summary>
        public int GetOffset(TextLocation location) => GetOffset(location.Line, location.Column);

        public int GetOffset(int line, int column)
        {
            DocumentLine l = GetLineByNumber(Math.Max(1, Math.Min(line, LineCount)));
            return l.Offset + Math.Max(0, Math.Min(column - 1, l.Length));
        }
    }
}
