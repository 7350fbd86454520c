using System.Collections.Generic;
using System.Linq;

namespace LorraRex.Excel
{
  /// <summary>
  /// The text runs of a rich text Excel cell, each with its own font style.
  /// </summary>
  public class StringCollection : List<String>
  {
    /// <summary>
    /// The texts of all runs without their style.
    /// </summary>
    /// <returns>The joined texts.</returns>
    public override string ToString()
    {
      return string.Concat(this.Select(s => s.Text));
    }
  } // class StringCollection
} // namespace LorraRex.Excel
