using System;

namespace LorraRex
{
    /// <summary>
    /// Base of the settings that are kept in a block of the document text, for example @config@...@;config@.
    /// </summary>
    public abstract class BlockConfig
    {
        /// <summary>
        /// Raised with the old and new values when Parse changes a setting.
        /// </summary>
        public event Action<object> Update;

        /// <summary>
        /// Read the settings from the document text.
        /// </summary>
        /// <param name="text">Document text.</param>
        /// <returns>True if the block was found and read.</returns>
        public abstract bool Parse(string text);

        /// <summary>
        /// Write the settings into the document text.
        /// </summary>
        /// <param name="text">Document text.</param>
        /// <returns>The text with the updated block.</returns>
        public abstract string UpdateText(string text);

        /// <summary>
        /// Raise the Update event.
        /// </summary>
        /// <param name="data">Old and new values.</param>
        protected void RaiseUpdate(object data)
        {
            Update?.Invoke(data);
        }

        /// <summary>
        /// Find the first block between startTag and the following endTag.
        /// </summary>
        /// <param name="text">Document text.</param>
        /// <param name="startTag">Start tag, for example "@config@".</param>
        /// <param name="endTag">End tag, for example "@;config@".</param>
        /// <returns>Null if a tag is missing, else { start of the start tag, index just past the end tag,
        /// index just past the start tag (start of the content), start of the end tag (end of the content) }.</returns>
        protected static int[] GetBlock(string text, string startTag, string endTag)
        {
            int start = text.IndexOf(startTag, StringComparison.Ordinal);
            if (start < 0)
                return null;
            int end = text.IndexOf(endTag, start + startTag.Length, StringComparison.Ordinal);
            if (end < 0)
                return null;
            return new int[] { start, end + endTag.Length, start + startTag.Length, end };
        }
    }
}
