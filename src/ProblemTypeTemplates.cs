/*
 * Turns an options dictionary into the text of an exam or problem file. Each GetFile override
 * builds a tree of Block objects whose Content mixes plain strings and nested Blocks, then renders
 * the root with ToString(0), which writes each block as an @name@ … @;name@ pair indented one tab
 * per nesting level. All templates except the description one start with a config block from
 * CreateConfig, which keeps only keys from its fixed list whose values differ from their defaults.
 * The exam template also fills missing keys into the caller's dictionary before reading them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace LorraRex
{
    /// <summary>
    /// Structural elements for template files
    /// </summary>
    public abstract class ProblemTypeTemplate
    {
        /// <summary>
        /// A named node whose Content holds strings and child Blocks in output order; a non-inline
        /// block puts each entry on its own indented line, while an inline block writes everything
        /// on a single line.
        /// </summary>
        protected class Block
        {
            private bool inlineCode = false;

            public List<object> Content { get; private set; } = new List<object>();

            /// <summary>
            /// new Block(name, false) binds to this overload and gives an empty block; the other
            /// constructors add one text line, each string of an array in order, or one child
            /// block.
            /// </summary>
            public Block(string name, bool inline = false)
            {
                Name = name;
                inlineCode = inline;
            }
            public Block(string name, string text, bool inline = false) 
            {
                Name = name;
                Content.Add(text);
                inlineCode = inline;
            }
            public Block(string name, string[] text, bool inline = false)
            {
                Name = name;
                foreach (string t in text)
                    Content.Add(t);
                inlineCode = inline;
            }
            public Block(string name, Block subblock, bool inline = false)
            {
                Name = name;
                Content.Add(subblock);
                inlineCode = inline;
            }
            /// <summary>
            /// Block name
            /// </summary>
            public string Name { get; set; }
            /// <summary>
            /// Returns the Block formatted as a structured block of text.
            /// </summary>
            /// <param name="indent">The indentation depth</param>
            /// <returns></returns>
            public string ToString(int indent)
            {
                // Add tabs for indentation depth
                string t = "";
                // Each level adds one tab: a block at indent 1 writes its tags after one tab and
                // its text lines after two.
                for (int i = 0; i < indent; ++i)
                    t += "\t";

                StringBuilder builder = new StringBuilder();
                if (inlineCode)
                    builder.Append(t + "@" + Name + "@");
                else
                    builder.AppendLine(t + "@" + Name + "@");

                // Example: Block("title", "Exam") at indent 1 gives "\t@title@", "\t\tExam" and
                // "\t@;title@", each ending in a newline; an inline Block("english", "Hi") gives
                // "@english@Hi@;english@" on one line.
                foreach (object o in Content)
                {
                    // Exact type tests: an entry that is neither a string nor a Block is skipped,
                    // and a null entry, such as a name that was not a string, makes GetType throw.
                    if (o.GetType() == typeof(string))
                    {
                        if (inlineCode)
                            builder.Append(o as string);
                        else
                            builder.AppendLine(t + "\t" + (o as string));
                    }
                    else if (o.GetType() == typeof(Block))
                    {
                        // Inside an inline block a child is rendered at indent + 1 and then
                        // trimmed, which drops its leading tabs and trailing newline so it stays
                        // on the parent's line.
                        if (inlineCode)
                            builder.Append((o as Block).ToString(indent + 1).Trim());
                        else
                            builder.Append((o as Block).ToString(indent + 1));
                    }
                }

                // Every block ends with a newline, so a following sibling starts on a fresh line;
                // in inline mode the closing tag follows the content directly, without
                // indentation.
                if (inlineCode)
                    builder.AppendLine("@;" + Name + "@");
                else
                    builder.AppendLine(t + "@;" + Name + "@");

                return builder.ToString();
            }
        }

        /// <summary>
        /// Assembles all options into a structured text block
        /// </summary>
        /// <returns></returns>
        protected Block CreateConfig(Dictionary<string, object> options)
        {
            // Always returned, even when no key qualifies; an empty config then prints only its
            // opening and closing tags.
            Block config = new Block("config", false); // Config block

            // The names and defaults arrays are parallel, index by index, and lines are emitted in
            // this order regardless of dictionary order; keys outside this list, such as name,
            // editor or instances, never reach the config block.
            string[] names = new string[] { "matlab", "examdebug", "problemdebug", "debug", "fullexam", "preview", "tolerance", "tfdeduction", "shuffletasks", "language", "roundednote", "latextables", "keepfloat", "feedback", "commentfield", "wildcards", "simplevectors", "breaktranslation" };
            object[] defaults = new object[] { false, false, true, false, false, true, 0.001, 0, true, "english", true, false, false, true, true, true, false, true };

            for (int i = 0; i < names.Length; ++i)
            {
                // object.Equals also compares the boxed types, so a stored int 0 for tolerance
                // would not match the double default 0.001 or even a double 0 and would be
                // written; a double 0.001 is omitted.
                if (options.ContainsKey(names[i]) && !Equals(options[names[i]], defaults[i]))
                {
                    string item = names[i] + "=";

                    // Bools become True or False; floats and doubles use the invariant culture so
                    // the separator is always a point, e.g. tolerance 0.01 is written
                    // "tolerance=0.01" under any locale; other values use their own ToString, e.g.
                    // "language=german".
                    if (options[names[i]].GetType() == typeof(bool))
                        item += (bool)options[names[i]] ? "True" : "False";
                    else if (options[names[i]].GetType() == typeof(float))
                        item += ((float)options[names[i]]).ToString(CultureInfo.InvariantCulture);
                    else if (options[names[i]].GetType() == typeof(double))
                        item += ((double)options[names[i]]).ToString(CultureInfo.InvariantCulture);
                    else
                        item += options[names[i]].ToString();

                    config.Content.Add(item);
                }
            }

            return config;
        }

        /// <summary>
        /// Returns the file as string
        /// </summary>
        /// <param name="options">A dictionary of all option values</param>
        /// <returns></returns>
        public abstract string GetFile(Dictionary<string, object> options);
    }

    /// <summary>
    /// Template for Exam files
    /// </summary>
    public class ProblemTypeExamTemplate : ProblemTypeTemplate
    {
        /// <summary>
        /// Returns the file as string
        /// </summary>
        /// <param name="options">A dictionary of all option values</param>
        /// <returns></returns>
        public override string GetFile(Dictionary<string, object> options)
        {
            // The name key must exist or the indexer throws; a name that is not a string becomes
            // null here, which later makes Block.ToString throw.
            string name = options["name"] as string;

            // Missing keys are added to the caller's own dictionary, so it still holds them after
            // the call; e.g. only name "Final" gives 500 instances, filename and foldername
            // "Final", and one empty problems line.
            if (options.ContainsKey("instances") == false)
                options.Add("instances", 500);
            if (options.ContainsKey("problems") == false)
                options.Add("problems", new string[] { "" });
            if (options.ContainsKey("examfilename") == false)
                options.Add("examfilename", name);
            if (options.ContainsKey("examfoldername") == false)
                options.Add("examfoldername", name);

            // Build file
            Block exam = new Block("exam", false);
            // The config block comes first and is always present, even when it is empty.
            exam.Content.Add(CreateConfig(options));
            exam.Content.Add(new Block("title", name, false));
            // The problem path is a fixed "./" and is not read from options.
            exam.Content.Add(new Block("problempath", "./", false));
            exam.Content.Add(new Block("instances", options["instances"].ToString(), false));
            exam.Content.Add(new Block("filename", options["examfilename"].ToString(), false));
            exam.Content.Add(new Block("foldername", options["examfoldername"].ToString(), false));
            // The cast requires problems to be a string array; each entry becomes its own indented
            // line inside the problems block.
            exam.Content.Add(new Block("problems", (string[])options["problems"], false));

            // Return string
            return exam.ToString(0);
        }
    }

    /// <summary>
    /// Template for Embedded problem files
    /// </summary>
    public class ProblemTypeEmbeddedTemplate : ProblemTypeTemplate
    {
        /// <summary>
        /// Returns the file as string
        /// </summary>
        /// <param name="options">A dictionary of all option values</param>
        /// <returns></returns>
        public override string GetFile(Dictionary<string, object> options)
        {
            // Build file
            Block problem = new Block("problem", false);
            // Config, type tag, name and empty preamble and content blocks; each empty block
            // prints one line of tabs between its tags, as in the drag-and-drop template.
            problem.Content.Add(CreateConfig(options));
            problem.Content.Add(new Block("problemtype", "embedded", false));
            problem.Content.Add(new Block("name", options["name"] as string, false));
            problem.Content.Add(new Block("preamble", "", false));
            problem.Content.Add(new Block("content", "", false));

            // Return string
            return problem.ToString(0);
        }
    }

    /// <summary>
    /// Template for Truefalse problem files
    /// </summary>
    public class ProblemTypeTrueFalseTemplate : ProblemTypeTemplate
    {
        /// <summary>
        /// Returns the file as string
        /// </summary>
        /// <param name="options">A dictionary of all option values</param>
        /// <returns></returns>
        public override string GetFile(Dictionary<string, object> options)
        {
            // Build file
            Block problem = new Block("problem", false);
            problem.Content.Add(CreateConfig(options));
            problem.Content.Add(new Block("problemtype", "truefalse", false));
            problem.Content.Add(new Block("name", options["name"] as string, false));
            problem.Content.Add(new Block("preamble", "", false));
            // Content holds an intro block plus raw strings. At indent 1 each string is prefixed
            // with two tabs before its own leading tabs, so "\tTRUE()" is written as three tabs
            // followed by TRUE().
            Block content = new Block("content", false);
            Block intro = new Block("intro", false);
            // The german and english blocks sit inside intro, so they render at indent 3 with
            // their text one tab deeper; the @german@ markers in the raw strings further down are
            // literal text, not Blocks.
            intro.Content.Add(new Block("german", "Bei diesen Fragen müssen sie entscheiden ob die Fragen richtig oder Falsch sind. Nicht ausgewählte Antworten werden als Falsch gewertet.", false));
            intro.Content.Add(new Block("english", "For these questions, you must decide whether the questions are correct or incorrect. Answers that are not selected will be counted as false.", false));
            content.Content.Add(intro);
            // Empty strings become lines holding only two tabs, separating the sample items in the
            // output.
            content.Content.Add("");
            content.Content.Add("@TF@");
            content.Content.Add("\tTRUE()");
            content.Content.Add("\t\t@german@Ein Photon kann 40.000 Jahre brauchen, um vom Kern der Sonne zur Oberfläche zu gelangen, aber nur 8 Minuten, um den Rest des Weges zur Erde zurückzulegen.@;german@");
            content.Content.Add("\t\t@english@It can take a photon 40,000 years to travel from the core of the sun to the surface, but only 8 minutes to travel the rest of the way to earth.@;english@");
            content.Content.Add("");
            content.Content.Add("@TF@");
            content.Content.Add("\tFALSE()");
            content.Content.Add("\t\t@german@Honig hat ein Verfallsdatum.@;german@");
            content.Content.Add("\t\t@english@Honey has an expiry date.@;english@");
            content.Content.Add("");
            content.Content.Add("@TF@");
            content.Content.Add("\ti=randint(1,10)");
            content.Content.Add("\tTRUEIF(i>5)");
            content.Content.Add("\t\t@german@$@i@$ ist größer als $5$@;german@");
            content.Content.Add("\t\t@english@$@i@$ is greater than $5$@;english@");
            problem.Content.Add(content);

            // Return string
            return problem.ToString(0);
        }
    }

    /// <summary>
    /// Template for Drag and Drop problem files
    /// </summary>
    public class ProblemTypeDragDropTemplate : ProblemTypeTemplate
    {
        /// <summary>
        /// Returns the file as string
        /// </summary>
        /// <param name="options">A dictionary of all option values</param>
        /// <returns></returns>
        public override string GetFile(Dictionary<string, object> options)
        {
            // Build file
            Block problem = new Block("problem", false);
            problem.Content.Add(CreateConfig(options));
            problem.Content.Add(new Block("problemtype", "dragdrop", false));
            problem.Content.Add(new Block("name", options["name"] as string, false));
            problem.Content.Add(new Block("preamble", "", false));
            problem.Content.Add(new Block("content", "", false));

            // Return string
            return problem.ToString(0);
        }
    }

    /// <summary>
    /// Template for Description problem files
    /// </summary>
    public class ProblemTypeDescriptionTemplate : ProblemTypeTemplate
    {
        /// <summary>
        /// Returns the file as string
        /// </summary>
        /// <param name="options">A dictionary of all option values</param>
        /// <returns></returns>
        public override string GetFile(Dictionary<string, object> options)
        {
            // Build file
            Block problem = new Block("problem", false);
            // No config block is added, so no option other than name affects this file.
            problem.Content.Add(new Block("problemtype", "description", false));
            problem.Content.Add(new Block("name", options["name"] as string, false));
            problem.Content.Add(new Block("content", "", false));
            
            // Return string
            return problem.ToString(0);
        }
    }

}
