// Stand-in for AvalonEdit written for this project: foldings are taken, not drawn.
using ICSharpCode.AvalonEdit.Editing;
using System.Collections.Generic;

namespace ICSharpCode.AvalonEdit.Folding
{
    /// <summary>
    /// A foldable range from StartOffset to EndOffset.
    /// </summary>
    public class NewFolding
    {
        public NewFolding(int startOffset, int endOffset)
        {
            StartOffset = startOffset;
            EndOffset = endOffset;
        }

        public int StartOffset { get; }
        public int EndOffset { get; }
    }

    /// <summary>
    /// Takes the foldings and drops them: the stand-in editor cannot collapse text.
    /// </summary>
    public class FoldingManager
    {
        public static FoldingManager Install(TextArea textArea) => new FoldingManager();

        public void UpdateFoldings(IEnumerable<NewFolding> newFoldings, int firstErrorOffset)
        {
        }
    }
}
