/*
 * Runs an external process on a background thread and reports its output lines and exit code back
 * through the WPF dispatcher. Start makes fresh stdout and stderr buffers, then runs the static
 * DoWork on a new thread with this instance as its argument. DoWork starts the process from psi,
 * hooks line reading for each redirected stream, waits for exit and calls RaiseExit. Subclasses
 * fill psi in their constructors and may override Start and OnExit.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace LorraRex
{
    public class ProcessAsync
    {
        public delegate void ExitHandler(int exitCode);
        public event ExitHandler Exit;
        public delegate void DataReceivedHandler(string data, bool isError);
        public event DataReceivedHandler DataReceived;
        /// <summary>
        /// Start replaces this thread on every run, so an instance can be started again after its
        /// process has exited.
        /// </summary>
        Thread t = new Thread(DoWork);
        volatile StringBuilder sb_out = new StringBuilder();
        volatile StringBuilder sb_err = new StringBuilder();
        volatile bool running = false;

        protected ProcessStartInfo psi = new ProcessStartInfo();

        public ProcessAsync(ProcessStartInfo startinfo)
        {
            psi = startinfo;
        }

        /// <summary>
        /// Stops a worker that is still running when the object is finalized.
        /// </summary>
        ~ProcessAsync()
        {
            this.Stop();
        }

        public bool IsRunning
        {
            get
            {
                return running;
            }
            set
            {
                // Setting the property only calls Start or Stop when the requested state differs
                // from the current one.
                if (value == true) { if (running == false) { Start(); } }
                if (value == false) { if (running == true) { Stop(); } }
            }
        }

        public bool HasOutput
        {
            get
            {
                return psi.RedirectStandardOutput == true || psi.RedirectStandardError == true;
            }
        }

        static void DoWork(object data)
        {
            ProcessAsync that = (ProcessAsync)data;
            Process p = null;
            try
            {
                p = Process.Start(that.psi);

                // int.MinValue is the exit code passed to RaiseExit on each failure path: no
                // process started, the thread aborted, or any other exception.
                if (p == null) { that.RaiseExit(int.MinValue); return; }
                if (p.HasExited) { that.RaiseExit(p.ExitCode); return; }

                // BeginOutputReadLine needs both redirection and UseShellExecute false, so both
                // are checked before it is called.
                if (p.StartInfo.RedirectStandardOutput == true && p.StartInfo.UseShellExecute == false)
                {
                    p.OutputDataReceived += (sender, e) =>
                    {
                        // Each line is buffered and forwarded on the dispatcher, so the buffers
                        // and DataReceived handlers run on the UI thread. The end-of-stream
                        // callback has null data; it is not buffered but is still forwarded.
                        App.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            if (e.Data != null) { that.sb_out.AppendLine(e.Data); }
                            if (that.DataReceived != null) { that.DataReceived(e.Data, false); }
                        }));
                    };
                    p.BeginOutputReadLine();
                }

                if (p.StartInfo.RedirectStandardError == true && p.StartInfo.UseShellExecute == false)
                {
                    p.ErrorDataReceived += (sender, e) =>
                    {
                        App.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            if (e.Data != null) { that.sb_err.AppendLine(e.Data); }
                            if (that.DataReceived != null) { that.DataReceived(e.Data, true); }
                        }));
                    };
                    p.BeginErrorReadLine();
                }

                // Exit is later queued at the same Background priority, so it is dispatched after
                // any line callbacks already queued.
                p.WaitForExit();
                that.RaiseExit(p.ExitCode);
            }
            catch (ThreadAbortException)
            {
                // Reached when Stop aborts the thread. The child process is killed, and errors
                // from Kill, such as an already-exited process, are ignored.
                try { if (p != null) { p.Kill(); } } catch { }
                that.RaiseExit(int.MinValue);
            }
            catch
            {
                that.RaiseExit(int.MinValue);
            }
            finally
            {
                if (p != null) { p.Dispose(); }
            }
        }

        private void RaiseExit(int exitCode)
        {
            // OnExit runs synchronously on the worker thread, before the Exit event is queued to
            // the dispatcher.
            running = false;
            OnExit(exitCode);
            if (Exit != null)
            {
                App.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    Exit(exitCode);
                }));
            }
        }

        protected string Escape(string path, string prefix = null)
        {
            string pre = prefix != null ? prefix : "";
            // Quotes prefix and path together when a space is found at an index above zero, so
            // ("C:\My Temp", "--logpath=") gives "--logpath=C:\My Temp" inside double quotes.
            if(path.IndexOf(' ') > 0)
            {
                return "\"" + pre + path + "\"";
            }
            return pre + path;
        }

        protected virtual void OnExit(int exitCode)
        {
        }

        public virtual void Start()
        {
            // Start does nothing while running. The buffers are replaced before the thread starts,
            // so GetStdOut and GetStdErr hold only the latest run.
            if (running == true) { return; }
            sb_out = new StringBuilder();
            sb_err = new StringBuilder();
            running = true;
            t = new Thread(DoWork);
            t.Start(this);
        }

        public void Stop()
        {
            if (running == false) { return; }
            // Only a thread that is running or blocked, as in WaitForExit, is aborted. Join waits
            // until DoWork's catch and finally blocks have finished.
            if (t.ThreadState != System.Threading.ThreadState.Running && t.ThreadState != System.Threading.ThreadState.WaitSleepJoin) { return; }
            t.Abort();
            t.Join();
            running = false;
        }

        public string GetStdOut()
        {
            return sb_out.ToString();
        }

        public string GetStdErr()
        {
            return sb_err.ToString();
        }
    }
}
