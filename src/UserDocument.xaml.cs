/*
 * Hosts an editable exam or problem document in an AvalonEdit editor and keeps two settings
 * objects, cconfig and pconfig, in step with the text in both directions. Text changes call
 * ReadBlocks, which parses the text into those objects. The Property* setters and Config_Update
 * work the other way and rewrite the whole document through UpdateText. The loading and editing
 * flags stop these two directions from feeding each other. Typing "@" opens a block completion
 * list, F10 raises Compile, and Save writes to disk, choosing a location when needed and
 * optionally trimming trailing whitespace first.
 */
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Indentation;
using ICSharpCode.AvalonEdit.Rendering;
using ICSharpCode.AvalonEdit.Search;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;

namespace LorraRex
{
    public partial class UserDocument : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only for the Property* members, either by their setters or by Config_Update when
        /// a settings object reports a change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public delegate void CompileHandle();
        /// <summary>
        /// Raised on F10 without Alt. Nothing happens when no handler is attached.
        /// </summary>
        public event CompileHandle Compile;

        /// <summary>
        /// These are registered under the CLR property names so they can be bound to. Title,
        /// ContentId and Unsaved read and write them.
        /// </summary>
        private static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(UserDocument));
        private static readonly DependencyProperty ContentIdProperty = DependencyProperty.Register("ContentId", typeof(string), typeof(UserDocument));
        private static readonly DependencyProperty UnsavedProperty = DependencyProperty.Register("Unsaved", typeof(bool), typeof(UserDocument));

        /// <summary>
        /// Stays true until the constructor has loaded the file and parsed it once, so
        /// Document_Changed ignores the initial load.
        /// </summary>
        private bool loading = true;
        /// <summary>
        /// The file the document is saved to. When it is null, Save asks for a location and Unsaved
        /// builds a "New ..." title.
        /// </summary>
        private FileInfo file;
        /// <summary>
        /// Settings parsed from the text (Matlab, language, rounded note, shuffle tasks). pconfig
        /// holds the problem type.
        /// </summary>
        private UserDocumentConfig cconfig = new UserDocumentConfig();
        private ProblemTypeConfig pconfig = new ProblemTypeConfig();

        /// <summary>
        /// Set while the blocks are read after a text change,
        /// to prevent an infinite update loop
        /// </summary>
        private bool editing = false;
        private readonly SearchPanel searchPanel;
        /// <summary>
        /// Only non-null while a completion popup is open. TextEntering uses this to decide whether
        /// to commit a selection.
        /// </summary>
        private CompletionWindow completionWindow;

        private ZalsadexFolding foldingStrategy = new ZalsadexFolding();
        private FoldingManager foldingManager;

        /// <summary>
        /// The order matters here: the editor exists only after InitializeComponent, handlers are
        /// attached before the file is loaded, and the config Update handlers are attached last.
        /// Because they come last, the first ReadBlocks cannot trigger Config_Update.
        /// </summary>
        public UserDocument(FileInfo of)
        {
            file = of;
            this.Title = of.Name;
            this.ContentId = of.FullName;

            this.Unsaved = false;

            InitializeComponent();

            editor.SyntaxHighlighting = HighlightingManager.Instance.GetDefinition("ZALSADEX");
            searchPanel = SearchPanel.Install(editor);
            this.ConfigureEditor();
            editor.TextArea.Document.Changed += Document_Changed;
            editor.TextArea.TextEntering += Editor_TextArea_TextEntering;
            editor.TextArea.TextEntered += Editor_TextArea_TextEntered;
            editor.TextArea.IndentationStrategy = new DefaultIndentationStrategy();
            // Keeps the status bar showing the caret's 1-based line and column.
            editor.TextArea.Caret.PositionChanged += (sender, e) =>
            {
                sbLn.Content = "Line: " + editor.TextArea.Caret.Line;
                sbCl.Content = "Column: " + editor.TextArea.Caret.Column;
            };
            this.foldingManager = FoldingManager.Install(editor.TextArea);
            editor.FontSize = GlobalOptions.Instance.EditorOptions.FontSize;

            editor.Load(of.FullName);

            // Builds a preview file name from the MD5 of the full path as 32 uppercase hex
            // characters (16 bytes, two characters each), so the same path always maps to the same
            // HTML file in the temp folder.
            using (var provider = MD5.Create())
            {
                byte[] hash = provider.ComputeHash(Encoding.UTF8.GetBytes(of.FullName));
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("X2"));
                }

                PreviewFile = System.IO.Path.Combine(GlobalOptions.Instance.Temp, sb.ToString() + ".html");
            }

            // WPF reports a bare F10 as Key.System with SystemKey F10, which is why the second branch
            // exists. In both branches F10 is marked handled even when Alt is held and Compile is not
            // called; other Alt keys pass on.
            editor.PreviewKeyDown += (sender, e) =>
            {
                if (e.Key == Key.F10)
                {
                    if (Compile != null && !e.KeyboardDevice.IsKeyDown(Key.LeftAlt) && !e.KeyboardDevice.IsKeyDown(Key.RightAlt))
                        Compile();
                    e.Handled = true;
                }
                if (e.Key == Key.System && e.SystemKey == Key.F10)
                {
                    if (Compile != null && !e.KeyboardDevice.IsKeyDown(Key.LeftAlt) && !e.KeyboardDevice.IsKeyDown(Key.RightAlt))
                        Compile();
                    e.Handled = true;
                }
            };

            // Removes a preview left over from an earlier session. Any failure to delete is
            // ignored.
            if (File.Exists(PreviewFile))
            {
                try
                {
                    File.Delete(PreviewFile);
                }
                catch { }
            }

            // Fills cconfig and pconfig from the loaded text before the editor is used, so the
            // Property* getters return the document's values.
            ReadBlocks();
            this.UpdateFoldings();

            loading = false;

            this.cconfig.Update += this.Config_Update;
            this.pconfig.Update += this.Config_Update;
        }

        #region Properties
        public string Title
        {
            get => (string)this.GetValue(TitleProperty);
            private set => this.SetValue(TitleProperty, value);
        }
        public string ContentId
        {
            get => (string)this.GetValue(ContentIdProperty);
            private set => this.SetValue(ContentIdProperty, value);
        }
        public bool Unsaved
        {
            get => (bool)this.GetValue(UnsavedProperty);
            // Rebuilds the title from scratch on every set, so the "*" is never doubled. For
            // example, with file "a.xmu" and value true the title becomes "a.xmu*". Without a
            // file, the title is built from the problem type and ContentId from index 8 onward.
            private set
            {
                if (this.file == null)
                {
                    this.Title = "New " + (this.PropertyProblemType == ProblemType.Exam ? "exam " : "problem ") + this.ContentId.Substring(8);
                }
                else
                    this.Title = this.file.Name;
                if (value) this.Title += "*";
                this.SetValue(UnsavedProperty, value);
            }
        }
        public int LineCount => editor.Document.LineCount;
        /// <summary>
        /// Setting 0 is ignored because AvalonEdit lines start at 1. Any other value moves the
        /// caret and scrolls that line into view.
        /// </summary>
        public int CaretLine
        {
            get => editor.TextArea.Caret.Line;
            set
            {
                if (value == 0) return;
                editor.TextArea.Caret.Line = value;
                editor.ScrollToLine(value);
            }
        }
        public bool? PropertyMatlab
        {
            get => cconfig.Matlab;
            // Setting a new value rewrites the whole text through UpdateText. That fires
            // Document_Changed, which marks the document unsaved and reparses it. Setting the
            // current value does nothing.
            set
            {
                if (value != cconfig.Matlab)
                {
                    cconfig.Matlab = value;
                    editor.Document.Text = cconfig.UpdateText(editor.Document.Text);
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PropertyMatlab"));
                }
            }
        }
        public Language PropertyLanguage
        {
            get => cconfig.Language;
            set
            {
                if (value != cconfig.Language)
                {
                    this.cconfig.Language = value;
                    editor.Document.Text = this.cconfig.UpdateText(editor.Document.Text);
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PropertyLanguage"));
                }
            }
        }
        /// <summary>
        /// Maps the language to display text and back. An unknown string, like an unknown enum
        /// value, becomes Not_defined.
        /// </summary>
        public string PropertyLanguageString
        {
            get
            {
                switch (cconfig.Language)
                {
                    case LorraRex.Language.English:
                        return "English";
                    case LorraRex.Language.German:
                        return "German";
                    case LorraRex.Language.German_and_English:
                        return "German and English";
                    case LorraRex.Language.Not_defined:
                        return "Not defined";
                    default:
                        return "Not defined";
                }
            }
            set
            {
                switch (value)
                {
                    case "English":
                        this.PropertyLanguage = LorraRex.Language.English;
                        break;
                    case "German":
                        this.PropertyLanguage = LorraRex.Language.German;
                        break;
                    case "German and English":
                        this.PropertyLanguage = LorraRex.Language.German_and_English;
                        break;
                    case "Not defined":
                        this.PropertyLanguage = LorraRex.Language.Not_defined;
                        break;
                    default:
                        this.PropertyLanguage = LorraRex.Language.Not_defined;
                        break;
                }
            }
        }
        public bool? PropertyRoundedNote
        {
            get => cconfig.RoundedNote;
            set
            {
                if (value != cconfig.RoundedNote)
                {
                    cconfig.RoundedNote = value;
                    editor.Document.Text = cconfig.UpdateText(editor.Document.Text);
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PropertyRoundedNote"));
                }
            }
        }
        public ProblemType PropertyProblemType
        {
            get => this.pconfig.ProblemType;
            // Uses pconfig rather than cconfig, so the rewrite goes through the problem-type
            // settings.
            set
            {
                if (value != this.pconfig.ProblemType)
                {
                    this.pconfig.ProblemType = value;
                    this.editor.Document.Text = this.pconfig.UpdateText(this.editor.Document.Text);
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PropertyProblemType"));
                }
            }
        }
        public bool? PropertyShuffleTasks
        {
            get => cconfig.ShuffleTasks;
            set
            {
                if (value != cconfig.ShuffleTasks)
                {
                    cconfig.ShuffleTasks = value;
                    editor.Document.Text = cconfig.UpdateText(editor.Document.Text);
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PropertyShuffleTasks"));
                }
            }
        }
        /// <summary>
        /// The temp HTML path derived in the constructor. Its value never changes after that.
        /// </summary>
        public string PreviewFile { get; private set; }
        #endregion

        /// <summary>
        /// Each edit marks the document unsaved and reparses it. editing is set only while parsing,
        /// so any Update event raised during ReadBlocks is dropped by Config_Update instead of
        /// rewriting the text again.
        /// </summary>
        private void Document_Changed(object sender, DocumentChangeEventArgs e)
        {
            if (loading)
                return;
            this.Unsaved = true;
            editing = true;
            ReadBlocks();
            editing = false;
        }

        private string GetBlock(string bn)
        {
            string text = "";
            int start = editor.Document.Text.IndexOf("@" + bn + "@");
            if (start >= 0)
            {
                text = editor.Document.Text.Substring(start + bn.Length + 2);

                int end = text.IndexOf("@;" + bn + "@");
                if (end < 0) end = text.IndexOf("@end" + bn + "@");
                if (end >= 0)
                {
                    text = text.Substring(0, end).Trim();
                }
            }
            return text;
        }

        /// <summary>
        /// Opens only for "@" and only when the completion option is All or Blocks. Variables taken
        /// from the preamble block come first, then the fixed block list.
        /// </summary>
        private void Editor_TextArea_TextEntered(object sender, TextCompositionEventArgs e)
        {
            if (e.Text == "@")
            {
                if (GlobalOptions.Instance.EditorOptions.CodeCompletion == OptionCodeCompletion.All || GlobalOptions.Instance.EditorOptions.CodeCompletion == OptionCodeCompletion.Blocks)
                {

                    string preamble = GetBlock("preamble");

                    completionWindow = new CompletionWindow(editor.TextArea);
                    IList<ICompletionData> data = completionWindow.CompletionList.CompletionData;

                    foreach (ZalsadexBlockCompletionData d in ZalsadexBlockCompletionData.GetVariableList(preamble))
                        data.Add(d);

                    foreach (ZalsadexBlockCompletionData d in ZalsadexBlockCompletionData.List)
                        data.Add(d);
                    completionWindow.Show();
                    // Clearing the field on close stops TextEntering from sending keys to a window
                    // that is gone.
                    completionWindow.Closed += (a, b) => {
                        completionWindow = null;
                    };
                }
            }
        }

        /// <summary>
        /// Any non-letter, non-digit character typed while the list is open commits the selected
        /// entry. Letters and digits keep filtering the list.
        /// </summary>
        private void Editor_TextArea_TextEntering(object sender, TextCompositionEventArgs e)
        {
            if (e.Text.Length > 0 && completionWindow != null)
            {
                if (!char.IsLetterOrDigit(e.Text[0]))
                {
                    // Whenever a non-letter is typed while the completion window is open,
                    // insert the currently selected element.
                    completionWindow.CompletionList.RequestInsertion(e);
                }
            }
        }

        /// <summary>
        /// Dispatches on the exact runtime type of data. A settings change rewrites the text and
        /// notifies only the properties whose old and new values differ. A problem-type update only
        /// notifies when HasUpdate is true. Calls that arrive with null data, or while editing is
        /// set, are ignored.
        /// </summary>
        private void Config_Update(object data)
        {
            if (data == null || editing) return;

            if (data.GetType() == typeof(UpdateConfigEventHandler))
            {
                UpdateConfigEventHandler ncd = (UpdateConfigEventHandler)data;
                editor.Document.Text = cconfig.UpdateText(editor.Document.Text);

                if (ncd.NewMatlab != ncd.OldMatlab)
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PropertyMatlab"));

                if (ncd.NewLanguage != ncd.OldLanguage)
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PropertyLanguage"));

                if (ncd.NewRoundedNote != ncd.OldRoundedNote)
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PropertyRoundedNote"));
            }
            else if (data.GetType() == typeof(UpdateProblemTypeEventHandler))
            {
                if (((UpdateProblemTypeEventHandler)data).HasUpdate == true)
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PropertyProblemType"));
            }
        }

        /// <summary>
        /// Re-raises focus from the inner editor as a GotFocus event of this control, so listeners
        /// attached to the control see it.
        /// </summary>
        private void editor_GotFocus(object sender, RoutedEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(UserControl.GotFocusEvent, this));
        }

        /// <summary>
        /// Both settings objects parse the same full text. Calling this does not mark the document
        /// unsaved.
        /// </summary>
        public void ReadBlocks()
        {
            cconfig.Parse(this.editor.Document.Text);
            pconfig.Parse(this.editor.Document.Text);
        }

        /// <summary>
        /// Returns the saved path, or null when the user cancels or declines to pick another
        /// folder. A dialog is forced when there is no file yet, or when the current path starts
        /// with the App folder or the Python path. This is a plain string prefix test.
        /// </summary>
        public string Save(bool newPath = false)
        {
            if (this.file == null)
                newPath = true;
            else
            {
                if (this.file.FullName.StartsWith(App.GetFolder()) || this.file.FullName.StartsWith(Python.GetPythonPath()))
                    newPath = true;
            }

            if (newPath == true)
            {
                SaveFileDialog dlg;
                // Repeats the dialog for as long as the user picks a refused folder and answers
                // Yes. The suggested name drops a trailing "*" from the title.
                while (true)
                {
                    dlg = new SaveFileDialog()
                    {
                        AddExtension = true,
                        CheckPathExists = true,
                        DefaultExt = ".xmu",
                        FileName = this.file == null ? (this.Title.EndsWith("*") ? this.Title.Substring(0, this.Title.Length - 1) : this.Title) + ".xmu" : this.file.FullName,
                        Filter = "examU|*.xmu",
                        FilterIndex = 1,
                        OverwritePrompt = true,
                        Title = "Save file as"
                    };

                    if (dlg.ShowDialog() == true)
                    {
                        if (dlg.FileName.StartsWith(App.GetFolder()) || dlg.FileName.StartsWith(Python.GetPythonPath()))
                        {
                            if (MessageBox.Show("The file cannot be saved in this directory. Do you want to select another location?", "Forbidden storage location", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                            {
                                continue;
                            }
                            else return null;
                        }
                        else
                        {
                            this.file = new FileInfo(dlg.FileName);
                            break;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            // Remove trailing whitespace
            if (GlobalOptions.Instance.EditorOptions.TrimEndsOnSave)
            {
                // Works from the last line to the first, so removing characters never shifts the
                // offsets of lines still to be visited. For example, a line "abc  " at offset 10
                // with end offset 15 trims to "abc", and 2 characters are removed starting at
                // offset 13.
                for (int l = editor.Document.LineCount; l > 0; l--)
                {
                    var line = editor.Document.GetLineByNumber(l);
                    string r = editor.Document.Text.Substring(line.Offset, line.EndOffset - line.Offset).TrimEnd();
                    if (r.Length != line.EndOffset - line.Offset)
                    {
                        editor.Document.Text = editor.Document.Text.Remove(line.Offset + r.Length, line.EndOffset - line.Offset - r.Length);
                    }
                }
            }

            // After writing, ContentId follows the new path. Resetting Unsaved rebuilds the title
            // from the new file name without "*".
            this.editor.Save(this.file.FullName);
            this.ContentId = this.file.FullName;
            this.Unsaved = false;
            return this.file.FullName;
        }

        public bool Undo()
        {
            return editor.Undo();
        }

        public bool Redo()
        {
            return editor.Redo();
        }

        public void Copy()
        {
            editor.Copy();
        }

        public void Paste()
        {
            editor.Paste();
        }

        public void Cut()
        {
            editor.Cut();
        }

        public void Search()
        {
            searchPanel.Open();
        }

        public void Replace()
        {
            FindReplaceDialog.ShowForReplace(this.editor);
        }

        /// <summary>
        /// For multi-line text, every line after the first gets the indent found at the caret
        /// offset. For example, with a four-space indent, "a\nb" becomes "a\n    b". The first line
        /// already sits at the caret.
        /// </summary>
        public void Insert(string text)
        {
            if(text.Contains("\n"))
            {
                string indent = editor.Document.GetIndent(editor.TextArea.Caret.Offset);
                var lines = text.Split('\n');
                for (int i = 1; i < lines.Length; i++)
                    lines[i] = indent + lines[i];
                text = string.Join("\n", lines);
            }
            editor.Document.Insert(editor.TextArea.Caret.Offset, text);
        }

        /// <summary>
        /// With no selection, inserts begin and end on separate lines at the caret. Otherwise it
        /// wraps the selection on the same line, with the trimmed markers separated by spaces.
        /// </summary>
        public void Arround(string begin, string end)
        {
            if (editor.TextArea.Selection.Length == 0)
            {
                Insert(begin + "\n" + end);
                return;
            }

            int start = editor.Document.GetOffset(editor.TextArea.Selection.StartPosition.Location);
            int stop = editor.Document.GetOffset(editor.TextArea.Selection.EndPosition.Location);

            // The selection can run backwards, so the offsets are put in order first.
            if (start > stop)
            {
                int tmp = start;
                start = stop;
                stop = tmp;
            }
            
            // The end marker is inserted first, so the start offset is still valid. For a
            // selection from 5 to 9, end goes in at 9 and then begin goes in at 5.
            editor.Document.Insert(stop, " " + end.Trim());
            editor.Document.Insert(start, begin.Trim() + " ");
        }

        /// <summary>
        /// Copies the global editor options onto this editor. It can be called again to apply
        /// changed options to an open document.
        /// </summary>
        public void ConfigureEditor()
        {
            editor.ShowLineNumbers = GlobalOptions.Instance.EditorOptions.ShowLineNumbers;
            editor.Options = GlobalOptions.Instance.EditorOptions.GetTextEditorOptions(editor.Options);
            editor.WordWrap = GlobalOptions.Instance.EditorOptions.WordWrap;
            editor.FontSize = GlobalOptions.Instance.EditorOptions.FontSize;
        }

        public bool MatlabRequired()
        {
            if (PropertyMatlab != null)
            {
                if ((bool)PropertyMatlab)
                    return true;
            }

            return editor.Document.Text.ToLower().Contains("@matlab@");
        }

        /// <summary>
        /// Returns the line of every occurrence. The search restarts one character after each hit,
        /// so overlapping hits count. For example, "aa" in "aaa" matches at 0 and 1, and the same
        /// line appears twice.
        /// </summary>
        public DocumentLine[] Search(string txt)
        {
            List<DocumentLine> list = new List<DocumentLine>();
            int pos = editor.Document.Text.IndexOf(txt);
            while (pos >= 0)
            {
                list.Add(editor.Document.GetLineByOffset(pos));
                pos = editor.Document.Text.IndexOf(txt, pos + 1);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Recomputes folds for the whole document. It is called once in the constructor and
        /// otherwise only when callers request it.
        /// </summary>
        public void UpdateFoldings()
        {
            this.foldingStrategy.UpdateFoldings(this.foldingManager, editor.Document);
        }

        /// <summary>
        /// Returns the instances block only when it parses as a positive integer. A missing,
        /// non-numeric, zero or negative value gives -1. For example, "3" gives 3 and "0" gives -1.
        /// </summary>
        public int GetInstances()
        {
            string number = GetBlock("instances");
            int n = -1;
            if (!int.TryParse(number, out n))
                n = -1;
            if (n <= 0)
                return -1;
            return n;
        }
    }
}
