/*
 * Completion entries for an AvalonEdit editor that insert block tags written as @name@ and closed
 * with @;name@. A static List holds the known names with their tag type, and GetVariableList turns
 * assignments in a preamble into extra entries. When an entry is accepted with Return, Complete
 * replaces the typed segment with text shaped by the entry's type. ZalsadexFolding also reads List
 * to decide which names can fold.
 */
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;

namespace LorraRex {
  public class ZalsadexBlockCompletionData : ICompletionData {
    /// <summary>
    /// Insertion shapes: StartEndTag gives name@ plus a closing @;name@ on the next line, Function
    /// gives name()@, Empty gives name;@, Single gives name@.
    /// </summary>
    public enum TagType {
      StartEndTag,
      Function,
      Empty,
      Single
    };
    /// <summary>
    /// Entries without a type default to StartEndTag; folding treats those, apart from exam and
    /// problem, as foldable blocks.
    /// </summary>
    public static ZalsadexBlockCompletionData[] List = new List<ZalsadexBlockCompletionData>(){
      new ZalsadexBlockCompletionData("lb"                  , TagType.Empty)
      ,new ZalsadexBlockCompletionData("pb"                  , TagType.Empty)
      ,new ZalsadexBlockCompletionData("hr"                  , TagType.Empty)
      ,new ZalsadexBlockCompletionData("em"                  )
      ,new ZalsadexBlockCompletionData("it"                  )
      ,new ZalsadexBlockCompletionData("uline"               )
      ,new ZalsadexBlockCompletionData("small"               )
      ,new ZalsadexBlockCompletionData("lstlisting"          )
      ,new ZalsadexBlockCompletionData("left"                )
      ,new ZalsadexBlockCompletionData("center"              )
      ,new ZalsadexBlockCompletionData("right"               )
      ,new ZalsadexBlockCompletionData("item"                )
      ,new ZalsadexBlockCompletionData("enumerate"           )
      ,new ZalsadexBlockCompletionData("itemize"             )
      ,new ZalsadexBlockCompletionData("numericalans"        , TagType.Function)
      ,new ZalsadexBlockCompletionData("chooseans"           , TagType.Function)
      ,new ZalsadexBlockCompletionData("textans"             , TagType.Function)
      ,new ZalsadexBlockCompletionData("TF"                  , TagType.Single)
      ,new ZalsadexBlockCompletionData("numans"              , TagType.Function)
      ,new ZalsadexBlockCompletionData("preamble"            )
      ,new ZalsadexBlockCompletionData("matlab"              )
      ,new ZalsadexBlockCompletionData("comment"             )
      ,new ZalsadexBlockCompletionData("region"              )
      ,new ZalsadexBlockCompletionData("assert"              )
      ,new ZalsadexBlockCompletionData("config"              )
      ,new ZalsadexBlockCompletionData("problemtype"         )
      ,new ZalsadexBlockCompletionData("name"                )
      ,new ZalsadexBlockCompletionData("content"             )
      ,new ZalsadexBlockCompletionData("matlabans"           , TagType.Function)   
      ,new ZalsadexBlockCompletionData("matlabfuncans"       , TagType.Function)
      ,new ZalsadexBlockCompletionData("german"              )   
      ,new ZalsadexBlockCompletionData("english"             )
      ,new ZalsadexBlockCompletionData("pmatrix"             )    
      ,new ZalsadexBlockCompletionData("intro"               )
      ,new ZalsadexBlockCompletionData("table"               )
      ,new ZalsadexBlockCompletionData("image"               )
      ,new ZalsadexBlockCompletionData("properties")
      ,new ZalsadexBlockCompletionData("tikz"                )
      ,new ZalsadexBlockCompletionData("background")
      ,new ZalsadexBlockCompletionData("label")
      ,new ZalsadexBlockCompletionData("drag")
      ,new ZalsadexBlockCompletionData("group")
      ,new ZalsadexBlockCompletionData("drop")
      ,new ZalsadexBlockCompletionData("left")
      ,new ZalsadexBlockCompletionData("top")
      ,new ZalsadexBlockCompletionData("title")
      ,new ZalsadexBlockCompletionData("problempath")
      ,new ZalsadexBlockCompletionData("instances")
      ,new ZalsadexBlockCompletionData("filename")
      ,new ZalsadexBlockCompletionData("foldername")
      ,new ZalsadexBlockCompletionData("problems")
      ,new ZalsadexBlockCompletionData("problem")
      ,new ZalsadexBlockCompletionData("exam")
      ,new ZalsadexBlockCompletionData("points")
    }.ToArray();
    public ZalsadexBlockCompletionData(string text, TagType type = TagType.StartEndTag) { BlockType = type; Text = text; }
    public TagType BlockType { get; private set; }
    public ImageSource Image => null;
    public string Text { get; private set; }
    // Use this property if you want to show a fancy UIElement in the list.
    public object Content { get => Text; }

    /// <summary>
    /// The description shown in the list is a fixed prefix plus the name.
    /// </summary>
    public object Description { get => "Description for " + Text; }

    /// <summary>
    /// Every entry has the same priority.
    /// </summary>
    public double Priority => 0;
    /// <summary> extract variable assignments, e.g.: %p = PointComputer("1","1"); </summary>
    public static ZalsadexBlockCompletionData[] GetVariableList(string preamble) {
      List<ZalsadexBlockCompletionData> list = new List<ZalsadexBlockCompletionData>();
      foreach (string item in preamble.Split('\n')) {
        if (item.IndexOf('=') > 1) {
          list.Add(new ZalsadexBlockCompletionData(item.Substring(0, item.IndexOf('=')).Trim(), TagType.Single));
        }
      }
      return list.ToArray();
    }

    public void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs) {
      // Only keyboard requests are handled; other insertion requests leave the document unchanged.
      if (insertionRequestEventArgs is KeyEventArgs args) {
        // Only Return inserts; any other key leaves Handled false so it is not swallowed.
        if (args.Key == Key.Return) {
          string newText = Text;
          // Example for center on a line indented by two spaces: "center@\n  @;center@", the
          // closing tag aligned with the line where completion began.
          if (BlockType == TagType.Function) newText = Text + "()@";
          else if (BlockType == TagType.StartEndTag) newText = Text + "@\n" + textArea.Document.GetIndent(completionSegment.Offset) + "@;" + Text + "@";
          else if (BlockType == TagType.Empty) newText = Text + ";@";
          else newText=Text+"@";
          // Replacing the completion segment overwrites the characters typed so far with the full
          // text.
          textArea.Document.Replace(completionSegment, newText);
          args.Handled = true;
        }
        else args.Handled = false;
      }
    }
  }
}
