using ICSharpCode.AvalonEdit.Document;
using System;

namespace LorraRex {
  public static class TextDocumentExtensions {
    /// <summary> leading whitespace of the line that holds the given offset </summary>
    public static string GetIndent(this TextDocument document, int offset) {
      TextLocation location = document.GetLocation(offset);
      DocumentLine line = document.GetLineByNumber(location.Line);
      string text = document.GetText(line.Offset, line.Length);
      if (text != text.TrimStart()) return text.Substring(0, text.Length - text.TrimStart().Length);
      return "";
    }
  }
}
