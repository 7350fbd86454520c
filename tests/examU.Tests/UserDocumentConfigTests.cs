/*
 * Tests UserDocumentConfig, which reads and writes the @config@ block of a problem or exam file.
 * Parse reads key = value lines into typed properties and keeps lines it does not know. UpdateText
 * rewrites an existing block or inserts a new one in a fixed layout. The Update event reports old
 * and new values and fires only when a parse actually changes them.
 */
using System.Collections.Generic;
using Xunit;

namespace LorraRex.Tests
{
    public class UserDocumentConfigTests
    {
        /// <summary>
        /// The sample mixes spaced and unspaced "=" and the key casing "RoundedNote", and it
        /// contains one key, feedback, that the class does not know.
        /// </summary>
        const string Problem = "@problem@\n\t@config@\n\t\tmatlab = True\n\t\tlanguage = german\n\t\tRoundedNote = False\n\t\tfeedback=True\n\t@;config@\n\t@name@\n\t\tA\n\t@;name@\n@;problem@\n";

        [Fact]
        public void ParseReadsTheBlockAndKeepsUnknownParameters()
        {
            var config = new UserDocumentConfig();
            Assert.True(config.Parse(Problem));
            Assert.True(config.Matlab);
            Assert.Equal(Language.German, config.Language);
            Assert.False(config.RoundedNote);
            // ShuffleTasks is not in the block, so it keeps a default of true.
            Assert.True(config.ShuffleTasks);
            // An unknown line is kept verbatim so it can be written back.
            Assert.Equal(new[] { "feedback=True" }, config.UnknownParameters);

            // A config block that ends the file, in the old form too
            Assert.True(config.Parse("@exam@\n\t@title@\n\t\tT\n\t@;title@\n\t@config@\n\t\tlanguage=english\n\t@endconfig@\n@;exam@"));
            Assert.Equal(Language.English, config.Language);
            // Matlab is nullable. It becomes null because the second text has no matlab line, so
            // values from the earlier parse are not carried over.
            Assert.Null(config.Matlab);
        }

        [Fact]
        public void UpdateTextRewritesTheBlockAfterAChange()
        {
            var config = new UserDocumentConfig();
            config.Parse(Problem);
            config.Language = Language.German_and_English;
            config.Matlab = false;
            string text = config.UpdateText(Problem);
            // Unknown lines come first, then the known keys in a fixed order with " = " spacing.
            // The key roundedNote starts with a lowercase r, and shuffletasks is added even though
            // the input did not contain it.
            Assert.Equal("@problem@\n\t@config@\n\t\tfeedback=True\n\t\tmatlab = False\n\t\tlanguage = genglish\n\t\troundedNote = False\n\t\tshuffletasks = True\n\t@;config@\n\t@name@\n\t\tA\n\t@;name@\n@;problem@\n",
                text.Replace("\r\n", "\n"));
            Assert.True(new UserDocumentConfig().Parse(text));
        }

        [Fact]
        public void UpdateTextInsertsABlockAndTurnsTheOldFormIntoTheNew()
        {
            var config = new UserDocumentConfig();
            // Without a config block Parse returns false. UpdateText then inserts the block right
            // after the opening line, with no language line because none was set.
            Assert.False(config.Parse("@exam@\n\t@title@\n\t\tT\n\t@;title@\n@;exam@"));
            config.Matlab = true;
            Assert.Equal("@exam@\n\t@config@\n\t\tmatlab = True\n\t\troundedNote = True\n\t\tshuffletasks = True\n\t@;config@\n\t@title@\n\t\tT\n\t@;title@\n@;exam@",
                config.UpdateText("@exam@\n\t@title@\n\t\tT\n\t@;title@\n@;exam@").Replace("\r\n", "\n"));

            string old = "@problem@\n\t@config@\n\t\tlanguage=english\n\t@endconfig@\n\t@preamble@\n\t@endpreamble@\n@;problem@";
            config.Parse(old);
            // The old closing markers @endconfig@ and @endpreamble@ become @;config@ and
            // @;preamble@.
            Assert.Equal("@problem@\n\t@config@\n\t\tlanguage = english\n\t\troundedNote = True\n\t\tshuffletasks = True\n\t@;config@\n\t@preamble@\n\t@;preamble@\n@;problem@",
                config.UpdateText(old).Replace("\r\n", "\n"));
        }

        [Fact]
        public void UpdateIsRaisedOnlyOnARealChange()
        {
            var config = new UserDocumentConfig();
            var updates = new List<UpdateConfigEventHandler>();
            // The handler receives an object that is cast to read the old and new values.
            config.Update += data => updates.Add((UpdateConfigEventHandler)data);

            config.Parse(Problem);
            // Parsing the same text again changes nothing, so no second event is raised.
            config.Parse(Problem);
            Assert.Single(updates);
            Assert.Equal(Language.German, updates[0].NewLanguage);
            Assert.Equal(Language.Not_defined, updates[0].OldLanguage);

            // A problem with no block turns Matlab from true to null, which counts as a change.
            config.Parse("@problem@\n@;problem@");
            Assert.Equal(2, updates.Count);
            Assert.Null(updates[1].NewMatlab);
            Assert.True(updates[1].OldMatlab);
        }
    }
}
