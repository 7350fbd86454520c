/*
 * Carries the previous and newly parsed values of four document settings; HasUpdate is true when
 * any pair differs, and a null bool? equals only null.
 */
namespace LorraRex
{
    public class UpdateConfigEventHandler
    {
        public bool? NewMatlab { get; set; }

        public bool? OldMatlab { get; set; }


        public Language NewLanguage { get; set; }

        public Language OldLanguage { get; set; }


        public bool? NewRoundedNote { get; set; }

        public bool? OldRoundedNote { get; set; }


        public bool? NewShuffleTasks { get; set; }

        public bool? OldShuffleTasks { get; set; }


        public bool HasUpdate => NewMatlab != OldMatlab || NewLanguage != OldLanguage || NewRoundedNote != OldRoundedNote || NewShuffleTasks != OldShuffleTasks;
    }
}
