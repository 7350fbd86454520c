using System.Linq;

namespace LorraRex
{
    /// <summary>
    /// A column separator of CSV files.
    /// </summary>
    public class Delimiter
    {
        /// <summary>
        /// The known separators, in the order in which DetectDelimiter tries them.
        /// </summary>
        public static Delimiter[] Delimiters { get; } = new Delimiter[]
        {
            new Delimiter(';', "Semicolon ;"),
            new Delimiter(',', "Comma ,"),
            new Delimiter('\t', "Tabulator"),
            new Delimiter('|', "Pipe |"),
            new Delimiter(' ', "Space")
        };

        private readonly string name;

        private Delimiter(char character, string name)
        {
            Character = character;
            this.name = name;
        }

        /// <summary>
        /// The separating character.
        /// </summary>
        public char Character { get; }

        /// <summary>
        /// The name shown to the user, different for each delimiter.
        /// </summary>
        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// Find the delimiter that splits every non-empty line into the same number of columns, more than one.
        /// </summary>
        /// <param name="lines">Lines of a CSV file.</param>
        /// <returns>The first matching delimiter of Delimiters, or null.</returns>
        public static Delimiter DetectDelimiter(string[] lines)
        {
            string[] data = lines.Where(l => l.Length > 0).ToArray();
            if (data.Length == 0)
                return null;
            foreach (Delimiter delimiter in Delimiters)
            {
                int columns = data[0].Split(delimiter.Character).Length;
                if (columns > 1 && data.All(l => l.Split(delimiter.Character).Length == columns))
                    return delimiter;
            }
            return null;
        }
    }
}
