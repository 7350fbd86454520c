/*
 * Builds AvalonEdit foldings for block pairs that span lines. For each foldable name it collects
 * opener offsets of @name@ and end offsets after @;name@ into one offset-sorted list, then
 * repeatedly pairs an opener directly followed by a closer. Pairs on a single line are dropped,
 * and the result is sorted by start offset.
 */
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorraRex {
  public class ZalsadexFolding {
    /// <summary>
    /// Offset-sorted markers: '+' is an opener start, '-' a closer end.
    /// </summary>
    private class FoldingStruct {
      private List<KeyValuePair<int, char>> list = new();
      public int Count => list.Count;
      public KeyValuePair<int, char> this[int index] {
        get {
          if (index < list.Count) return list[index];
          else return new KeyValuePair<int, char>(-1, '\0');
        }
      }
      int CompareByOffset(KeyValuePair<int, char> a, KeyValuePair<int, char> b) => a.Key.CompareTo(b.Key);
      public void Add(int offset, char d) {
        list.Add(new KeyValuePair<int, char>(offset, d));
        list.Sort(CompareByOffset);
      }
      /// <summary>
      /// Pairs the first adjacent '+' and '-' whose text contains a line break, removing both;
      /// removal exposes outer pairs, so openers at 0 and 10 with ends at 30 and 50 fold 10–30
      /// first, then 0–50. Returns (-1, -1) when nothing is left.
      /// </summary>
      public NewFolding Pop(ITextSource document) {
        NewFolding retval = new NewFolding(-1, -1);
        for (int i = 0; i < list.Count - 1; i++) {
          if (list[i].Value == '+') {
            if (list[i + 1].Value == '-') {
              if (document.Text.Substring(list[i].Key, list[i + 1].Key - list[i].Key).IndexOf('\n') > 0) {
                retval = new NewFolding(list[i].Key, list[i + 1].Key);
                list.RemoveAt(i + 1);
                list.RemoveAt(i);
                break;
              } else {
                list.RemoveAt(i + 1);
                list.RemoveAt(i);
                i--; // step back by one as the bracket is removed
              }
            }
          }
        }
        return retval;
      }
    }
    private static string[] blocks;
    static ZalsadexFolding() {
      List<string> list = new List<string>();
      foreach (ZalsadexBlockCompletionData item in ZalsadexBlockCompletionData.List) {
        if (item.Text == "exam" || item.Text == "problem" || item.BlockType != ZalsadexBlockCompletionData.TagType.StartEndTag) continue;
        list.Add(item.Text);
      }
      blocks = list.ToArray();
      list.Clear();
    }
    public ZalsadexFolding() {
    }
    public void UpdateFoldings(FoldingManager manager, TextDocument document) {
      int firstErrorOffset;
      IEnumerable<NewFolding> newFoldings = CreateNewFoldings(document, out firstErrorOffset);
      manager.UpdateFoldings(newFoldings, firstErrorOffset);
    }
    public IEnumerable<NewFolding> CreateNewFoldings(TextDocument document, out int firstErrorOffset) {
      // Errors are never reported; -1 tells the manager there is none.
      firstErrorOffset = -1;
      return CreateNewFoldings(document);
    }

    public IEnumerable<NewFolding> CreateNewFoldings(ITextSource document) {
      List<NewFolding> newFoldings = new List<NewFolding>();
      foreach (string item in blocks) {
        FoldingStruct foldingStruct = new FoldingStruct();
        int foldingStart = document.Text.IndexOf("@" + item + "@");
        while (foldingStart >= 0) {
          foldingStruct.Add(foldingStart, '+');
          // Resumes just past the found marker, which is name length + 2 long.
          foldingStart = document.Text.IndexOf("@" + item + "@", foldingStart + item.Length + 2);
        }
        foldingStart = document.Text.IndexOf("@;" + item + "@");
        while (foldingStart >= 0) {
          // End sits two characters past the closing marker, clamped to text length: @;center@ at
          // 100 spans 100–108, end 111.
          int foldingEnd = Math.Min(foldingStart + item.Length + 5, document.Text.Length);
          foldingStruct.Add(foldingEnd, '-');
          foldingStart = document.Text.IndexOf("@;" + item + "@", foldingEnd);
        }
        NewFolding folding = foldingStruct.Pop(document);
        while (folding.StartOffset >= 0 && folding.EndOffset > folding.StartOffset) {
          newFoldings.Add(folding);
          folding = foldingStruct.Pop(document);
        }
      }
      // Foldings from different names are interleaved, and FoldingManager expects them ordered by
      // start.
      newFoldings.Sort((a, b) => a.StartOffset.CompareTo(b.StartOffset));
      return newFoldings;
    }
  }
}
