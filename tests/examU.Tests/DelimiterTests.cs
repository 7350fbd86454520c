/*
 * Tests delimiter detection on sample lines: each case expects the matching instance from
 * Delimiter.Delimiters, or null when no separator splits every line into equal columns.
 */
using System.Linq;
using Xunit;

namespace LorraRex.Tests
{
    public class DelimiterTests
    {
        /// <summary>
        /// The comma case includes an empty line and still expects the comma, so detection must not
        /// fail on a blank line.
        /// </summary>
        [Theory]
        [InlineData(';', "a;b;c", "1;2;3")]
        [InlineData(',', "a,b", "1,2", "", "3,4")]
        [InlineData('\t', "a\tb", "1\t2")]
        [InlineData(';', "1,5;2,5", "3,5;4,5")] // decimal commas: the semicolon is tried first
        [InlineData('|', "a|b", "1|2")]
        public void DetectDelimiter_FindsTheSeparatorOfEqualColumns(char expected, params string[] lines)
        {
            Delimiter delimiter = Delimiter.DetectDelimiter(lines);

            Assert.Contains(delimiter, Delimiter.Delimiters);
            Assert.Equal(expected, delimiter.Character);
        }

        /// <summary>
        /// The cases have no separator, column counts 2 and 3, and no lines at all.
        /// </summary>
        [Theory]
        [InlineData("abc", "def")]
        [InlineData("a;b", "a;b;c")]
        [InlineData]
        public void DetectDelimiter_NoEqualColumnsGivesNull(params string[] lines)
        {
            Assert.Null(Delimiter.DetectDelimiter(lines));
        }

        [Fact]
        public void Delimiters_NamesMatchBackToOneDelimiter()
        {
            string[] names = Delimiter.Delimiters.Select(d => d.ToString()).ToArray();

            // ToString names must be distinct so each name maps back to one delimiter.
            Assert.Equal(names.Length, names.Distinct().Count());
            Assert.Contains(Delimiter.Delimiters, d => d.Character == ',');
        }
    }
}
