/*
 * Defines the fixed set of problem kinds and keeps a text document's problem-type marker in step
 * with the one selected. ProblemType holds one shared instance per kind, each with its own
 * template and, for some kinds, an options control. ProblemTypeConfig.Parse reads the kind from
 * the document text and passes an old/new pair to RaiseUpdate when the kind changes. UpdateText
 * writes the current kind back, switching the outer tags between "@exam@" and "@problem@" and
 * adding, rewriting or removing the "@problemtype@" block.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace LorraRex
{
    public class ProblemType
    {
        /// <summary>
        /// The private constructor means only the static instances below ever exist, so kinds are
        /// compared by reference, as HasUpdate and UpdateText do.
        /// </summary>
        private ProblemType() { }

        public string Name { get; private set; }
        public string TypeDescription { get; private set; }
        public string DocumentName { get; private set; }

        public ProblemTypeOptions Options { get; private set; }
        public ProblemTypeTemplate Template { get; private set; }

        /// <summary>
        /// Matching is case-insensitive because the input is lowered, e.g. "TrueFalse" becomes
        /// "truefalse" and yields TrueFalse; null, empty or unknown names give null.
        /// </summary>
        public static ProblemType Parse(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            switch (name.ToLower())
            {
                case "exam": return ProblemType.Exam;
                case "embedded": return ProblemType.Embedded;
                case "truefalse": return ProblemType.TrueFalse;
                case "dragdrop": return ProblemType.DragDrop;
                case "description": return ProblemType.Description;
                case "essay": return ProblemType.Essay;
                case "upload": return ProblemType.Upload;
            }
            return null;
        }

        /// <summary>
        /// Static auto-properties are initialized in declaration order when the class is first
        /// used, so every kind exists before Parse can return it.
        /// </summary>
        public static ProblemType Exam { get; private set; } = new ProblemType()
        {
            Name = "exam",
            TypeDescription = "Creates a exam file that summarizes various tasks.",
            DocumentName = "exam",
            Template = new ProblemTypeExamTemplate(),
            Options = new ProblemTypeExamOptions()
        };

        public static ProblemType Embedded { get; private set; } = new ProblemType()
        {
            Name = "embedded",
            TypeDescription = "Creates a task that can contain various input options.",
            DocumentName = "embedded",
            Template = new ProblemTypeEmbeddedTemplate(),
            Options = new ProblemTypeEmbeddedOptions()
        };

        public static ProblemType TrueFalse { get; private set; } = new ProblemType()
        {
            Name = "truefalse",
            TypeDescription = "Creates a simple true-false task.",
            DocumentName = "true/false",
            Template = new ProblemTypeTrueFalseTemplate(),
            Options = new ProblemTypeTrueFalseOptions()
        };

        /// <summary>
        /// DragDrop, Description and Upload set no Options, so their Options property stays null.
        /// </summary>
        public static ProblemType DragDrop { get; private set; } = new ProblemType()
        {
            Name = "dragdrop",
            DocumentName = "drag & drop",
            TypeDescription = "Creates a drag & drop task.",
            Template = new ProblemTypeDragDropTemplate()
        };

        public static ProblemType Description { get; private set; } = new ProblemType()
        {
            Name = "description",
            DocumentName = "description",
            TypeDescription = "Creates an empty file without questions, e.g. for a table of contents.",
            Template = new ProblemTypeDescriptionTemplate()
        };

        public static ProblemType Essay { get; private set; } = new ProblemType()
        {
            Name = "essay",
            TypeDescription = "Creates a free text task.",
            DocumentName = "Essay",
            Template = new ProblemTypeEssayTemplate(),
            Options = new ProblemTypeEssayOptions()
        };

        public static ProblemType Upload { get; private set; } = new ProblemType()
        {
            Name = "upload",
            TypeDescription = "Creates a task to upload files.",
            DocumentName = "Upload",
            Template = new ProblemTypeUploadTemplate()
        };
    }

    public class UpdateProblemTypeEventHandler
    {
        public ProblemType NewProblemType { get; set; }
        public ProblemType OldProblemType { get; set; }
        /// <summary>
        /// This compares by reference, so two nulls count as no update.
        /// </summary>
        public bool HasUpdate => NewProblemType != OldProblemType;
    }

    public class ProblemTypeConfig : BlockConfig
    {
        public ProblemType ProblemType { get; set; }

        public override bool Parse(string text)
        {
            var argNew = new UpdateProblemTypeEventHandler()
            {
                NewProblemType = null,
                OldProblemType = this.ProblemType
            };
            // Cleared first so that each early return below leaves no stale kind from an earlier
            // parse.
            this.ProblemType = null;
            // An exam document is recognised by its leading tag alone and needs no "@problemtype@"
            // block.
            if (text.StartsWith("@exam@"))
            {
                this.ProblemType = ProblemType.Exam;
                argNew.NewProblemType = ProblemType.Exam;
                if (argNew.HasUpdate)
                {
                    RaiseUpdate(argNew);
                }
                return false;
            }
            // The code reads pos[2]..pos[3] as the inner text of the block and cuts out
            // pos[0]..pos[1] as the whole block.
            var pos = GetBlock(text, "@problemtype@", "@;problemtype@");
            if (pos == null)
            {
                if (argNew.HasUpdate)
                {
                    RaiseUpdate(argNew);
                }
                return false;
            }
            var typeStr = text.Substring(pos[2], pos[3] - pos[2]).Trim().ToLower();
            // An empty block leaves NewProblemType null, so the code below clears ProblemType and
            // returns false.
            if (!string.IsNullOrEmpty(typeStr))
            {
                argNew.NewProblemType = ProblemType.Parse(typeStr);
                if (argNew.NewProblemType == null)
                {
                    if (argNew.HasUpdate)
                    {
                        RaiseUpdate(argNew);
                    }
                    return false;
                }
            }
            if (argNew.HasUpdate)
            {
                RaiseUpdate(argNew);
            }
            // Assigned only after RaiseUpdate, so during that call ProblemType is still null.
            this.ProblemType = argNew.NewProblemType;
            return this.ProblemType != null;
        }

        public override string UpdateText(string text)
        {
            // Without a block the text is either an exam or a problem that has no type yet, and
            // each case is rewritten differently.
            var pos = GetBlock(text, "@problemtype@", "@;problemtype@");
            if (pos == null)
            {
                if (text.StartsWith("@exam@"))
                {
                    if (ProblemType != ProblemType.Exam)
                    {
                        // E.g. "@exam@…@;exam@" with Essay becomes
                        // "@problem@\n\t@problemtype@\n\t\tessay\n\t@;problemtype@…@;problem@".
                        return text.Replace("@exam@", "@problem@\n\t@problemtype@\n\t\t" + ProblemType.Name + "\n\t@;problemtype@").Replace("@;exam@", "@;problem@");
                    }
                    return text;
                }
                if (ProblemType == ProblemType.Exam)
                {
                    // Exam documents carry no type block, so only the outer tags are renamed.
                    return text.Replace("@problem@", "@exam@").Replace("@;problem@", "@;exam@");
                }
                return text.Replace("@problem@", "@problem@\n\t@problemtype@\n\t\t" + ProblemType.Name + "\n\t@;problemtype@");
            }
            if (ProblemType == ProblemType.Exam)
            {
                // Drops the block and renames the opening tag only in the text before it and the
                // closing tag only in the text after it.
                return text.Substring(0, pos[0]).Replace("@problem@", "@exam@") +
                    text.Substring(pos[1]).Replace("@;problem@", "@;exam@");
            }
            else
            {
                // The new block is built from Name, e.g. "truefalse" and not the DocumentName
                // "true/false", so Parse can read it back.
                return text.Substring(0, pos[0]).Replace("@exam@", "@problem@") +
                    "@problemtype@\n\t\t" + ProblemType.Name + "\n\t@;problemtype@" +
                    text.Substring(pos[1]).Replace("@;exam@", "@;problem@");
            }
        }
    }
}
