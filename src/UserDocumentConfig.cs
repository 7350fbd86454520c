/*
 * Reads and writes the settings block of a document's text. Parse resets every setting to its
 * default, then locates the block between "@config@" and "@;config@" or "@endconfig@". It applies
 * recognised key = value lines, keeps the rest in UnknownParameters, and raises an update when any
 * setting changed. UpdateText renders the current settings into a fresh block. It splices that
 * block over the old one or inserts it after a leading exam or problem marker.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace LorraRex
{
    public class UserDocumentConfig : BlockConfig
    {

        /// <summary>
        /// Unrecognised key = value lines, trimmed but kept in their original case, which
        /// UpdateText writes back ahead of the known settings.
        /// </summary>
        public List<String> UnknownParameters { get; private set; } = new List<String>();



        public bool? Matlab { get; set; }
        public Language Language { get; set; }

        // Task
        public bool? RoundedNote { get; set; } = true;
        public bool? ShuffleTasks { get; set; } = true;


        public override bool Parse(string text)
        {
            // Snapshot of the settings before parsing; the New side starts at the reset defaults,
            // so a key missing from the block counts as set back to its default.
            var oldUpdate = new UpdateConfigEventHandler
            {
                NewMatlab = null,
                NewLanguage = Language.Not_defined,
                NewRoundedNote = true,
                NewShuffleTasks = true,

                OldMatlab = Matlab,
                OldLanguage = Language,
                OldRoundedNote = RoundedNote,
                OldShuffleTasks = ShuffleTasks
            };

            UnknownParameters.Clear();
            Matlab = null;
            Language = Language.Not_defined ;
            RoundedNote = true;
             ShuffleTasks = true;

            // The newer "@;config@" end marker wins when it appears anywhere in the text;
            // otherwise the older "@endconfig@" form is used.
            var c = (text.IndexOf("@;config@") < 0) ? GetBlock(text, "@config@", "@endconfig@") : GetBlock(text, "@config@", "@;config@");
            if (c == null)
            {
                // Even without a block, the reset above may have changed settings, so an update is
                // still raised.
                if (oldUpdate.HasUpdate)
                    RaiseUpdate(oldUpdate);
                return false;
            }
            string[] lines = text.Substring(c[0], c[1] - c[0]).Trim().Split(new char[] { '\n' });
            if (lines != null)
            {
                for (int i = 0; i < lines.Length; i++)
                {
                    lines[i] = lines[i].Trim();
                    // Skips blank lines and marker lines that begin and end with '@'; Trim also
                    // removes the '\r' left by splitting CRLF text on '\n'.
                    if (lines[i].Length != 0 && (!lines[i].StartsWith("@") || !lines[i].EndsWith("@")))
                    {
                        // Lines without '=', or starting with it, are dropped. Key and value are
                        // lower-cased, so "roundedNote = False" gives key "roundednote" and value
                        // "false".
                        if (lines[i].IndexOf('=') > 0)
                        {
                            var parameter = lines[i].Substring(0, lines[i].IndexOf('=')).Trim().ToLower();
                            var value = lines[i].Substring(lines[i].IndexOf('=') + 1).Trim().ToLower();
                            if (parameter == "matlab")
                            {
                                // Any value other than "true" sets false rather than leaving null.
                                Matlab = value == "true";
                                oldUpdate.NewMatlab = Matlab;
                            }
                            else if (parameter == "language")
                            {
                                if (value == "german")
                                    Language = Language.German;
                                else if (value == "english")
                                    Language = Language.English;
                                else if (value == "genglish")
                                    Language = Language.German_and_English;
                                else
                                    Language = Language.Not_defined;
                                oldUpdate.NewLanguage = Language;
                            }
                            else if (parameter == "roundednote")
                            {
                                RoundedNote = value == "true";
                                oldUpdate.NewRoundedNote = RoundedNote;
                            }
                            else if (parameter == "shuffletasks")
                            {
                                ShuffleTasks = value == "true";
                                oldUpdate.NewShuffleTasks = ShuffleTasks;
                            }
                            else
                                UnknownParameters.Add(lines[i]);

                        }
                    }
                }
            }
            if (oldUpdate.HasUpdate)
                RaiseUpdate(oldUpdate);

            return true;
        }

        public override string UpdateText(string text)
        {
            // Old-style end markers are rewritten first, so an existing block is found and written
            // back ending in "@;config@".
            text = text.Replace("@endconfig@", "@;config@").Replace("@endpreamble@","@;preamble@");
            var c = (text.IndexOf("@;config@") < 0) ? GetBlock(text, "@config@", "@endconfig@") : GetBlock(text, "@config@", "@;config@");
            var lines = new List<String>(UnknownParameters.ToArray());
            // Null settings and Language.Not_defined produce no line, so they drop out of the
            // rewritten block.
            if (Matlab.HasValue)
                lines.Add("matlab = " + (Matlab.Value ? "True" : "False"));

            switch (Language)
            {
                case Language.English: lines.Add("language = english"); break;
                case Language.German: lines.Add("language = german"); break;
                case Language.German_and_English: lines.Add("language = genglish"); break;
            }

            if (RoundedNote.HasValue)
                lines.Add("roundedNote = " + (RoundedNote.Value ? "True" : "False"));
            if (ShuffleTasks.HasValue)
                lines.Add("shuffletasks = " + (ShuffleTasks.Value ? "True" : "False"));

            var configBlock = new StringBuilder();
            // With nothing to write, configBlock stays empty, so an existing block is removed
            // entirely.
            if (lines.Count > 0)
            {
                configBlock.AppendLine((c == null ? "\t" : "") + "@config@");
                foreach (var x in lines)
                    configBlock.AppendLine("\t\t" + x);
                configBlock.Append("\t@;config@");
            }
            // With no block present, a tab-indented block is inserted after the @exam@ or
            // @problem@ marker the text starts with; other text returns unchanged apart from the
            // marker renaming.
            if (c == null)
            {
                if (text.StartsWith("@exam@"))
                    return text.Replace("@exam@", "@exam@\n" + configBlock.ToString());
                else if (text.StartsWith("@problem@"))
                    return text.Replace("@problem@", "@problem@\n" + configBlock.ToString());
                return text;
            }
            return text.Substring(0, c[0]) + configBlock.ToString() + text.Substring(c[1]);
        }
    }
}
