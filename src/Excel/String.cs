namespace LorraRex.Excel
{
  /// <summary>
  /// A text of an Excel cell with its font style.
  /// </summary>
  public class String
  {
    /// <summary>
    /// The text.
    /// </summary>
    public string Text { get; set; }
    /// <summary>
    /// True if the text is bold.
    /// </summary>
    public bool Bold { get; set; }
    /// <summary>
    /// True if the text is italic.
    /// </summary>
    public bool Italic { get; set; }
    /// <summary>
    /// True if the text is underlined.
    /// </summary>
    public bool Underline { get; set; }

    /// <summary>
    /// The text without its style.
    /// </summary>
    /// <returns>The text.</returns>
    public override string ToString()
    {
      return this.Text;
    }
  } // class String
} // namespace LorraRex.Excel
