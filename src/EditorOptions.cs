/*
 * Holds the text editor settings as change-notifying properties that XmlSerializer can write and
 * read, and moves them to and from AvalonEdit's TextEditorOptions. The constructor copies ten
 * display and editing flags out of a TextEditorOptions instance. GetTextEditorOptions writes the
 * same ten back onto an instance the caller passes in. Line numbers, word wrap, trimming on save,
 * code completion and font size are never copied either way. Every setter raises PropertyChanged
 * through Raise, and only when the stored value really changes.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using ICSharpCode.AvalonEdit;
using System.ComponentModel.DataAnnotations;

namespace LorraRex
{
	/// <summary>
	/// XmlSerializer builds this type through the public parameterless constructor and then fills
	/// in every public read/write property from the settings file.
	/// </summary>
	[XmlRoot(ElementName = "Editor")]
	public class EditorOptions : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The copied flags are overwritten by the constructor body, so these initial values do not
		/// last past construction. ShowLineNumbers, CodeCompletion and FontSize keep their values
		/// here, because nothing copies into them.
		/// </summary>
		bool _EnableRectangularSelection = true;
		bool _EnableTextDragDrop = true;
		bool _ShowLineNumbers = true;
		bool _EnableHyperlinks = true;
		bool _EnableEmailHyperlinks = true;
		OptionCodeCompletion _CodeCompletion = OptionCodeCompletion.All;
		int _FontSize = 16;

		/// <summary>
		/// Starts from a new TextEditorOptions, so the ten copied flags take AvalonEdit's own
		/// defaults.
		/// </summary>
		public EditorOptions()
			: this(new TextEditorOptions())
		{
		}

		public EditorOptions(TextEditorOptions data)
		{
			// Reads from a copy made with AvalonEdit's copy constructor rather than from data
			// itself.
			var options = new TextEditorOptions(data);
			_ShowColumnRuler = options.ShowColumnRuler;
			_ShowEndOfLine = options.ShowEndOfLine;
			_ConvertTabsToSpaces = options.ConvertTabsToSpaces;
			_HighlightCurrentLine = options.HighlightCurrentLine;
			_EnableRectangularSelection = options.EnableRectangularSelection;
			_EnableTextDragDrop = options.EnableTextDragDrop;
			_ShowTabs = options.ShowTabs;
			_EnableHyperlinks = options.EnableHyperlinks;
			_ShowSpaces = options.ShowSpaces;
			_EnableEmailHyperlinks = options.EnableEmailHyperlinks;
		}

		[Description("Sets whether the column ruler should be shown.")]
		public bool ShowColumnRuler
		{
			get { return _ShowColumnRuler; }
			set
			{
				// An equal value returns early, so assigning the current value again raises no
				// event. Every setter below follows the same pattern.
				if (value != _ShowColumnRuler)
				{
					_ShowColumnRuler = value;
					Raise("ShowColumnRuler");
				}
			}
		} bool _ShowColumnRuler;

		[Description("Sets whether to show ¶ at the end of lines.")]
		public bool ShowEndOfLine
		{
			get { return _ShowEndOfLine; }
			set
			{
				if (value != _ShowEndOfLine)
				{
					_ShowEndOfLine = value;
					Raise("ShowEndOfLine");
				}
			}
		} bool _ShowEndOfLine;

		[Description("Sets whether to use spaces for indentation instead of tabs.")]
		public bool ConvertTabsToSpaces
		{
			get { return _ConvertTabsToSpaces; }
			set
			{
				if (value != _ConvertTabsToSpaces)
				{
					_ConvertTabsToSpaces = value;
					Raise("ConvertTabsToSpaces");
				}
			}
		} bool _ConvertTabsToSpaces;

		[Description("Sets if current line should be highlighted.")]
		public bool HighlightCurrentLine
		{
			get { return _HighlightCurrentLine; }
			set
			{
				if (value != _HighlightCurrentLine)
				{
					_HighlightCurrentLine = value;
					Raise("HighlightCurrentLine");
				}
			}
		} bool _HighlightCurrentLine;

		[Description("Enables rectangular selection (press ALT and select a rectangle)")]
		public bool EnableRectangularSelection
		{
			get { return _EnableRectangularSelection; }
			set
			{
				if (value != _EnableRectangularSelection)
				{
					_EnableRectangularSelection = value;
					Raise("EnableRectangularSelection");
				}
			}
		}

		[Description("Enable dragging text within the text area.")]
		public bool EnableTextDragDrop
		{
			get { return _EnableTextDragDrop; }
			set
			{
				if (value != _EnableTextDragDrop)
				{
					_EnableTextDragDrop = value;
					Raise("EnableTextDragDrop");
				}
			}
		}

		[Description("Sets whether to show » for tabs.")]
		public bool ShowTabs
		{
			get { return _ShowTabs; }
			set
			{
				if (value != _ShowTabs)
				{
					_ShowTabs = value;
					Raise("ShowTabs");
				}
			}
		} bool _ShowTabs;

		[Description("Specifies whether line numbers are shown on the left to the text view.")]
		public bool ShowLineNumbers
		{
			get { return _ShowLineNumbers; }
			set
			{
				if (value != _ShowLineNumbers)
				{
					_ShowLineNumbers = value;
					Raise("ShowLineNumbers");
				}
			}
		}

		[Description("Sets whether to enable clickable hyperlinks in the editor.")]
		public bool EnableHyperlinks
		{
			get { return _EnableHyperlinks; }
			set
			{
				if (value != _EnableHyperlinks)
				{
					_EnableHyperlinks = value;
					Raise("EnableHyperlinks");
				}
			}
		}

		[Description("Sets whether to show · for spaces.")]
		public bool ShowSpaces
		{
			get { return _ShowSpaces; }
			set
			{
				if (value != _ShowSpaces)
				{
					_ShowSpaces = value;
					Raise("ShowSpaces");
				}
			}
		} bool _ShowSpaces;

		[Description("Sets whether to enable clickable hyperlinks for e-mail addresses in the editor.")]
		public bool EnableEmailHyperlinks
		{
			get { return _EnableEmailHyperlinks; }
			set
			{
				if (value != _EnableEmailHyperlinks)
				{
					_EnableEmailHyperlinks = value;
					Raise("EnableEmailHyperlinks");
				}
			}
		}

		[Description("Specifies whether the text editor uses word wrapping.")]
		public bool WordWrap
		{
			get { return _WordWrap; }
			set
			{
				if (value != _WordWrap)
				{
					_WordWrap = value;
					Raise("WordWrap");
				}
			}
		}
		/// <summary>
		/// This field has no initializer, so word wrap starts off. TrimEndsOnSave below behaves the
		/// same way.
		/// </summary>
		bool _WordWrap;

		[Description("Removes all spaces and tabs at the end of lines when saving.")]
		public bool TrimEndsOnSave
		{
			get { return _TrimEndsOnSave; }
			set
			{
				if (value != _TrimEndsOnSave)
				{
					_TrimEndsOnSave = value;
					Raise("TrimEndsOnSave");
				}
			}
		}
		bool _TrimEndsOnSave;

		[Description("Code completion")]
		public OptionCodeCompletion CodeCompletion
		{
			get { return _CodeCompletion; }
			set
			{
				if (value != _CodeCompletion)
				{
					_CodeCompletion = value;
					Raise("CodeCompletion");
				}
			}
		}

		/// <summary>
		/// The range is only metadata for validators. The setter stores any value, for example 40,
		/// and raises FontSize for it.
		/// </summary>
		[Description("Font size")]
		[Range(8, 30)]
		public int FontSize
		{
			get { return _FontSize; }
			set
			{
				if (value != _FontSize)
				{
					_FontSize = value;
					Raise("FontSize");
				}
			}
		}

		/// <summary>
		/// The null-conditional call skips the event when nothing is subscribed. Options subscribes
		/// here and forwards the name with a prefix.
		/// </summary>
		void Raise(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		/// <summary>
		/// Assigns the ten shared flags onto data and returns that same instance. The five settings
		/// held only here are left alone. A null data fails at the first assignment.
		/// </summary>
		public TextEditorOptions GetTextEditorOptions(TextEditorOptions data)
		{
			data.ShowColumnRuler = _ShowColumnRuler;
			data.ShowEndOfLine = _ShowEndOfLine;
			data.ConvertTabsToSpaces = _ConvertTabsToSpaces;
			data.HighlightCurrentLine = _HighlightCurrentLine;
			data.EnableRectangularSelection = _EnableRectangularSelection;
			data.EnableTextDragDrop = _EnableTextDragDrop;
			data.ShowTabs = _ShowTabs;
			data.EnableHyperlinks = _EnableHyperlinks;
			data.ShowSpaces = _ShowSpaces;
			data.EnableEmailHyperlinks = _EnableEmailHyperlinks;
			return data;
		}
	}
}
