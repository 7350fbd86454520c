// Stand-in for AvalonEdit written for this project: indentation after Enter.
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Indentation
{
    /// <summary>
    /// Called by the text area for the new line after Enter.
    /// </summary>
    public interface IIndentationStrategy
    {
        void IndentLine(TextDocument document, DocumentLine line);
    }

    /// <summary>
    /// Gives the line the leading whitespace of the line above, in place of its own.
    /// </summary>
    public class DefaultIndentationStrategy : IIndentationStrategy
    {
        public void IndentLine(TextDocument document, DocumentLine line)
        {
            if (line.LineNumber < 2)
                return;
            string previous = document.GetText(document.GetLineByNumber(line.LineNumber - 1));
            string current = document.GetText(line);
            string indent = previous.Substring(0, previous.Length - previous.TrimStart(' ', '\t').Length);
            document.Replace(line.Offset, current.Length - current.TrimStart(' ', '\t').Length, indent);
        }
    }
}
