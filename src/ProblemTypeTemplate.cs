/*
 * Builds the text of a problem file for two problem types, essay and upload. Each nests Block
 * objects under a root "problem" block and renders it with ToString(0). Both pass the whole
 * options dictionary to CreateConfig and read its "name" key. The essay type also reads "points",
 * "editor" and "lines" into an @essay(...)@ directive that refers to the answer labelled answer1.
 */
using System.Collections.Generic;

namespace LorraRex
{
    public class ProblemTypeEssayTemplate : ProblemTypeTemplate
    {
        public override string GetFile(Dictionary<string, object> options)
        {
            Block problem = new Block("problem", false);
            problem.Content.Add(CreateConfig(options));
            problem.Content.Add(new Block("problemtype", "essay", false));
            // The as cast yields null when "name" holds something other than a string, while a
            // missing key throws KeyNotFoundException.
            problem.Content.Add(new Block("name", options["name"] as string, false));

            problem.Content.Add(new Block("preamble", "", false));

            Block answer = new Block("answer", false);
            answer.Content.Add(new Block("label", "answer1", true));
            answer.Content.Add("");
            problem.Content.Add(answer);

            Block content = new Block("content", "", false);
            content.Content.Add("@essay(" + options["points"].ToString() + ", answer=answer1, editor=" + options["editor"].ToString() + ", lines=" + options["lines"].ToString() + ", upload=False)@");
            problem.Content.Add(content);

            return problem.ToString(0);
        }
    }
    public class ProblemTypeUploadTemplate : ProblemTypeTemplate
    {
        public override string GetFile(Dictionary<string, object> options)
        {
            Block problem = new Block("problem", false)
            {
                Content =
                {
                    CreateConfig(options),
                    new Block("problemtype", "upload", false),
                    new Block("name", options["name"] as string, false),
                    new Block("answer", "", false)
                }
            };

            Block content = new Block("content", "", false);
            // The upload directive is fixed and takes nothing from options.
            content.Content.Add("@upload(1)@");
            problem.Content.Add(content);

            return problem.ToString(0);
        }
    }
}
