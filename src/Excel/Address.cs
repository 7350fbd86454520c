namespace LorraRex.Excel
{
  /// <summary>
  /// The address of an Excel cell, for example "B3".
  /// </summary>
  public class Address
  {
    /// <summary>
    /// Row number. First row is row number zero (0).
    /// </summary>
    public int Row { get; set; }
    /// <summary>
    /// Column number. Column "A" is column number zero (0).
    /// </summary>
    public int Column { get; set; }

    /// <summary>
    /// Create an address from a cell reference.
    /// </summary>
    /// <param name="address">Cell reference, for example "B3" or "AA10".</param>
    public Address(string address)
    {
      int col = 0;
      int i = 0;
      for (; i < address.Length && char.IsLetter(address[i]); i++)
      {
        col = col * 26 + (char.ToUpperInvariant(address[i]) - 'A' + 1);
      }
      this.Column = col - 1;
      this.Row = int.Parse(address.Substring(i)) - 1;
    }

    /// <summary>
    /// Create an address from row and column number.
    /// </summary>
    /// <param name="row">Row number. First row is row number zero (0).</param>
    /// <param name="col">Column number. First column is column number zero (0).</param>
    public Address(int row, int col)
    {
      this.Row = row;
      this.Column = col;
    }

    /// <summary>
    /// The cell reference, for example "AA10".
    /// </summary>
    /// <returns>Column letters followed by the row number.</returns>
    public override string ToString()
    {
      string letters = "";
      for (int n = this.Column + 1; n > 0; n = (n - 1) / 26)
      {
        letters = (char)('A' + (n - 1) % 26) + letters;
      }
      return letters + (this.Row + 1).ToString();
    }
  } // class Address
} // namespace LorraRex.Excel
