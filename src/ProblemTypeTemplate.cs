using System.Collections.Generic;

namespace LorraRex
{
    public class ProblemTypeEssayTemplate : ProblemTypeTemplate
    {
        public override string GetFile(Dictionary<string, object> options)
        {
            Block content = new Block("problem", false);
            content.Content.Add(CreateConfig(options));
            content.Content.Add(new Block("problemtype", "essay", false));
            content.Content.Add(new Block("name", options["name"] as string, false));

            content.Content.Add(new Block("preamble", "", false));

            Block answer = new Block("answer", false);
            answer.Content.Add(new Block("label", "answer1", true));
            answer.Content.Add("");
            content.Content.Add(answer);

            Block body = new Block("content", "", false);
            body.Content.Add("@essay(" + options["points"].ToString() + ", answer=answer1, editor=" + options["editor"].ToString() + ", lines=" + options["lines"].ToString() + ", upload=False)@");
            content.Content.Add(body);

            return content.ToString(0);
        }
    }
    public class ProblemTypeUploadTemplate : ProblemTypeTemplate
    {
        public override string GetFile(Dictionary<string, object> options)
        {
            Block content = new Block("problem", false)
            {
                Content =
                {
                    CreateConfig(options),
                    new Block("problemtype", "upload", false),
                    new Block("name", options["name"] as string, false),
                    new Block("answer", "", false)
                }
            };

            Block body = new Block("content", "", false);
            body.Content.Add("@upload(1)@");
            content.Content.Add(body);

            return content.ToString(0);
        }
    }
}
