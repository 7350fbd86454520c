/*
 * Runs every task-type template with the same options and checks the text it writes. Each file is
 * framed by @problem@ markers and holds tab-indented blocks, and UserDocumentConfig must be able
 * to read its config back. The exam template is checked on its own for its config, title, instance
 * count, file name and problem list.
 */
using System.Collections.Generic;
using Xunit;

namespace LorraRex.Tests
{
    public class ProblemTypeTemplateTests
    {
        /// <summary>
        /// Returns a new dictionary on each call because the exam check adds keys to its copy.
        /// Matlab is a real bool, while editor is the string "True".
        /// </summary>
        static Dictionary<string, object> Options() => new Dictionary<string, object>
        {
            { "name", "Task 1" }, { "matlab", true }, { "language", "genglish" },
            { "points", 5 }, { "editor", "True" }, { "lines", 10 }
        };

        [Fact]
        public void EachTaskTypeWritesItsFileAndTheEditorReadsItsConfigBack()
        {
            var types = new Dictionary<string, ProblemTypeTemplate>
            {
                { "embedded", new ProblemTypeEmbeddedTemplate() },
                { "truefalse", new ProblemTypeTrueFalseTemplate() },
                { "dragdrop", new ProblemTypeDragDropTemplate() },
                { "description", new ProblemTypeDescriptionTemplate() },
                { "essay", new ProblemTypeEssayTemplate() },
                { "upload", new ProblemTypeUploadTemplate() }
            };
            foreach (var type in types)
            {
                // Line endings are turned into \n so the checks do not depend on the platform's
                // newline.
                string text = type.Value.GetFile(Options()).Replace("\r\n", "\n");
                Assert.StartsWith("@problem@\n", text);
                Assert.EndsWith("@;problem@\n", text);
                Assert.Contains("\t@problemtype@\n\t\t" + type.Key + "\n\t@;problemtype@\n", text);
                Assert.Contains("\t@name@\n\t\tTask 1\n\t@;name@\n", text);

                var config = new UserDocumentConfig();
                // Parse returns false only for the description file, so the config checks stop
                // there for that type.
                Assert.Equal(type.Key != "description", config.Parse(text));
                if (type.Key == "description")
                    continue;
                Assert.True(config.Matlab);
                // The option value "genglish" is read back as German_and_English.
                Assert.Equal(Language.German_and_English, config.Language);
            }
            // Options has no "upload" or "answer" key, so upload=False and answer=answer1 come
            // from the essay template itself.
            Assert.Contains("@essay(5, answer=answer1, editor=True, lines=10, upload=False)@", types["essay"].GetFile(Options()));

            var exam = Options();
            exam["instances"] = 3;
            // Each entry of the problems array is written on its own line inside the problems
            // block.
            exam["problems"] = new[] { "p1", "p2" };
            string examText = new ProblemTypeExamTemplate().GetFile(exam).Replace("\r\n", "\n");
            Assert.StartsWith("@exam@\n\t@config@\n\t\tmatlab=True\n\t\tlanguage=genglish\n\t@;config@\n", examText);
            Assert.Contains("\t@title@\n\t\tTask 1\n\t@;title@\n", examText);
            Assert.Contains("\t@instances@\n\t\t3\n\t@;instances@\n", examText);
            Assert.Contains("\t@filename@\n\t\tTask 1\n\t@;filename@\n", examText);
            Assert.Contains("\t@problems@\n\t\tp1\n\t\tp2\n\t@;problems@\n@;exam@", examText);
        }
    }
}
