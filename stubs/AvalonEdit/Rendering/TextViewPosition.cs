// Stand-in for AvalonEdit written for this project. Nothing is rendered; only this position type lives here.
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Rendering
{
    /// <summary>
    /// A position in the editor, as the selection reports its ends.
    /// </summary>
    public struct TextViewPosition
    {
        public TextViewPosition(TextLocation location)
        {
            Location = location;
        }

        public TextLocation Location { get; }
    }
}
