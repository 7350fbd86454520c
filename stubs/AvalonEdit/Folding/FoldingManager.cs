// Stand-in for AvalonEdit written for this project: foldings are kept, not drawn.
using ICSharpCode.AvalonEdit.Editing;
using System.Collections.Generic;
using System.Linq;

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
    /// Holds the foldings last given to it. The stand-in editor cannot collapse text, so they are
    /// not shown.
    /// </summary>
    public class FoldingManager
    {
        private List<NewFolding> foldings = new List<NewFolding>();

        public static FoldingManager Install(TextArea textArea) => new FoldingManager();

        public void UpdateFoldings(IEnumerable<NewFolding> newFoldings, int firstErrorOffset)
        {
            foldings = newFoldings.ToList();
        }
    }
}
