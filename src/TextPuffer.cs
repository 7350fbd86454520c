/*
 * A string buffer whose every read and write of _Text happens under one lock, so appends, reads
 * and Pop's take-and-clear do not interleave across threads.
 */
using System;

namespace LorraRex
{
    public class TextPuffer
    {
        private object _Mutex = new object();
        private string _Text;


        public string Text
        {
            get { lock (_Mutex) return _Text; }
            set { lock (_Mutex) _Text = value; }
        }


        public void Append(string txt)
        {
            if (String.IsNullOrEmpty(txt))
                return;
            lock (_Mutex)
            {
                if (_Text == null)
                    _Text = "";
                _Text += txt;
            }
        }


        public string Peek() => Text;


        /// <summary>
        /// Returns the content and resets it to null in one locked step; an empty or never-filled
        /// buffer yields "" rather than null.
        /// </summary>
        public string Pop()
        {
            lock (_Mutex)
            {
                var retval = _Text ?? "";
                _Text = null;
                return retval; 
            }
        }

        public override string ToString() => Text;
    }
}
