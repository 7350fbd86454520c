/*
 * Locates a bundled Python interpreter, builds process settings for it, and wraps specific Python
 * invocations. The static constructor searches upward from App.GetFolder() for python.exe.
 * CreateProcessStartInfo returns null when none was found, and every helper and subclass builds on
 * it. GetVersion, MatlabTest, MatlabSetup and StopDaemon run short blocking processes and swallow
 * errors. ZalsadexPreview, ZalsadexCompile, MatlabDaemon and PipProcess are ProcessAsync
 * subclasses that set command lines for the zalsadex.compiler module or pip and run later through
 * Start.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace LorraRex
{
    public static class Python
    {
        private static FileInfo pypath = null;

        static Python()
        {
            // The loop stops at the first hit or once dir.Parent is null, so the root directory
            // itself is not checked. In each folder, a python subfolder is preferred over a
            // python.exe lying beside it.
            for (DirectoryInfo dir = new DirectoryInfo(App.GetFolder()); pypath == null && dir.Parent != null; dir = dir.Parent)
            {
                if (pypath == null && File.Exists(dir.FullName + "\\python\\python.exe")) { pypath = new FileInfo(dir.FullName + "\\python\\python.exe"); }
                if (pypath == null && File.Exists(dir.FullName + "\\python.exe")) { pypath = new FileInfo(dir.FullName + "\\python.exe"); }
            }
        }

        public static ProcessStartInfo CreateProcessStartInfo()
        {
            // Returns null when no interpreter was found by the static constructor.
            if (pypath == null) { return null; }
            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = pypath.FullName,
                WorkingDirectory = pypath.Directory.FullName,
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = false,
                RedirectStandardOutput = false,
                RedirectStandardInput = false
            };
            // Puts the interpreter folder and its Lib and Scripts subfolders ahead of the
            // inherited PATH, and points PYTHONHOME and PYTHONPATH at the interpreter folder.
            psi.EnvironmentVariables["path"] = pypath.Directory.FullName + ";" + pypath.Directory.FullName + "\\Lib;" + pypath.Directory.FullName + "\\Scripts;" + psi.EnvironmentVariables["path"];
            psi.EnvironmentVariables["PYTHONHOME"] = pypath.Directory.FullName;
            psi.EnvironmentVariables["PYTHONPATH"] = pypath.Directory.FullName;

            return psi;
        }

        public static Version GetVersion()
        {
            try
            {
                using (Process p = new Process())
                {
                    p.StartInfo = Python.CreateProcessStartInfo();
                    p.StartInfo.Arguments = "--version";
                    p.StartInfo.RedirectStandardOutput = true;

                    if (p.Start())
                    {
                        p.WaitForExit();
                        try
                        {
                            string stdout = p.StandardOutput.ReadToEnd();
                            // The first run of digits and dots is taken, so output "Python 3.8.10"
                            // gives Version 3.8.10. A lone "3" makes the Version constructor
                            // throw, which is caught and ends in null.
                            Regex regex = new Regex("([0-9.]+)");
                            Match m = regex.Match(stdout);
                            if (m.Success)
                            {
                                return new Version(m.Groups[1].Value);
                            }
                        }
                        catch { }
                    }
                }
            }
            catch { }
            // Null on any failure: no interpreter, a failed start, no match, or an unparsable
            // number.
            return null;
        }

        public static string GetPythonPath()
        {
            return pypath != null ? pypath.Directory.FullName : null;
        }

        /// <summary>
        /// Imports matlab.engine in Python and prints its engine directory. The result is stdout
        /// followed by stderr, trimmed, so when the import fails the error text is returned
        /// instead. Null when the process cannot be set up or started.
        /// </summary>
        public static string MatlabTest()
        {
            string stdout = null;
            try
            {
                using (Process p = new Process())
                {
                    p.StartInfo = Python.CreateProcessStartInfo();
                    p.StartInfo.RedirectStandardError = true;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.Arguments = "-u -c \"import matlab.engine;print(matlab.engine._engine_dir)\"";

                    if (p.Start())
                    {
                        // stderr is read while stdout is, so that neither pipe fills before the exit.
                        var stderr = p.StandardError.ReadToEndAsync();
                        // stdout starts as null, and string concatenation treats null as empty, so
                        // the first += yields just the output text.
                        try { stdout += p.StandardOutput.ReadToEnd(); } catch { }
                        try { stdout += stderr.Result; } catch { }
                        p.WaitForExit();
                    }
                }
            }
            catch { }

            return stdout != null ? stdout.Trim() : null;
        }

        public static void MatlabSetup(string path, string temp)
        {
            // setup.py gets this scratch folder as its build base, and the folder is deleted
            // afterwards. Each step swallows its own errors, so the cleanup still runs when the
            // install fails.
            string build = temp + "\\mlpyextbuild";
            try
            {
                if (!Directory.Exists(build)) { Directory.CreateDirectory(build); } 
            }
            catch { }

            try
            {
                using (Process p = new Process())
                {
                    p.StartInfo = Python.CreateProcessStartInfo();
                    // A console window is shown while setup.py build and install run in path, and
                    // the call blocks until that process exits.
                    p.StartInfo.CreateNoWindow = false;
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.Arguments = "setup.py build --build-base=\"" + build + "\" install";
                    p.StartInfo.WorkingDirectory = path;
                    if (p.Start())
                    {
                        p.WaitForExit();
                    }
                }
            }
            catch { }

            try
            {
                if (Directory.Exists(build)) { Directory.Delete(build, true); }
            }
            catch { }
        }
    }
    /// <summary>
    /// Runs the zalsadex compiler in debug mode on one input file, writing its log and output into
    /// temp and passing the HTML file's name as --debugname.
    /// </summary>
    public class ZalsadexPreview : ProcessAsync
    {
        private string Temp;
        private string HtmlFile;

        public ZalsadexPreview(FileInfo inputFile, string temp, string html)
            : base(Python.CreateProcessStartInfo())
        {
            Temp = temp;
            HtmlFile = html;

            psi.RedirectStandardError = true;
            psi.RedirectStandardOutput = true;

            // With temp C:\Tmp and html C:\Tmp\p.html, this gives --logpath=C:\Tmp --output=C:\Tmp
            // and --debugname=p.html, plus --problems set to the input file's folder.
            psi.Arguments = "-u -c \"import zalsadex.compiler; zalsadex.compiler.main()\" --background=True " + Escape(Temp, "--logpath=") + " " + Escape(Temp, "--output=") + " " + Escape(inputFile.Directory.FullName, "--problems=") + " --debug=True --debugname=" + Path.GetFileName(HtmlFile);
            // The whole input file is read on construction; when it contains @exam@,
            // --fullexam=True is added.
            if (File.ReadAllText(inputFile.FullName).Contains("@exam@")) { psi.Arguments += " --fullexam=True"; }
            if (GlobalOptions.Instance.ZalsadexOptions.UseMatlabDaemon) { psi.Arguments += " --mldaemon=True"; }
            // The input path is always appended last, after every flag.
            psi.Arguments += " " + Escape(inputFile.FullName);
        }

        public string GetLog()
        {
            // Null when no zalsadex.log exists in the temp folder.
            return File.Exists(Temp + "\\zalsadex.log") ? File.ReadAllText(Temp + "\\zalsadex.log") : null;
        }

        public string GetHtmlFile()
        {
            return HtmlFile;
        }

        /// <summary>
        /// Runs on the worker thread before Exit is raised. By the time Exit handlers run, the HTML
        /// file therefore exists, holding an empty page if the run produced none.
        /// </summary>
        protected override void OnExit(int exitCode)
        {
            if(File.Exists(HtmlFile) == false)
            {
                File.WriteAllText(HtmlFile, "<html></html>");
            }
        }

        public override void Start()
        {
            if(IsRunning == true) { return; }
            // The old HTML is deleted first, so OnExit can tell whether this run wrote a new one.
            try { if (File.Exists(HtmlFile)) { File.Delete(HtmlFile); } } catch { }
            // The log is removed only when the DeleteLogOnPreview option is set, and any error
            // from the delete is ignored.
            if (GlobalOptions.Instance.ZalsadexOptions.DeleteLogOnPreview) { try { File.Delete(Temp + "\\zalsadex.log"); } catch { } }
            base.Start();
        }
    }

    public class ZalsadexCompile : ProcessAsync
    {
        private string Temp;

        public ZalsadexCompile(FileInfo inputFile, string temp, string output, bool debug = false)
            : base(Python.CreateProcessStartInfo())
        {
            Temp = temp;

            psi.RedirectStandardError = true;
            psi.RedirectStandardOutput = true;

            // The debug argument sets --debug, --problemdebug and --examdebug together; unlike the
            // preview, --output here is the given output path.
            psi.Arguments = "-u -c \"import zalsadex.compiler; zalsadex.compiler.main()\" --background=True " + Escape(Temp, "--logpath=") + " --output=" + Escape(output) + " " + Escape(inputFile.Directory.FullName, "--problems=") + " --debug=" + (debug ? "True" : "False") + " --problemdebug=" + (debug ? "True" : "False") + " --examdebug=" + (debug ? "True" : "False");
            if (GlobalOptions.Instance.ZalsadexOptions.UseMatlabDaemon) { psi.Arguments += " --mldaemon=True"; }
            psi.Arguments += " " + Escape(inputFile.FullName);
        }

        public string GetLog()
        {
            return File.Exists(Temp + "\\zalsadex.log") ? File.ReadAllText(Temp + "\\zalsadex.log") : null;
        }

        public override void Start()
        {
            if (IsRunning == true) { return; }
            // Clears the previous log only when DeleteLogOnCompile is set, so otherwise GetLog can
            // return text from earlier runs.
            if (GlobalOptions.Instance.ZalsadexOptions.DeleteLogOnCompile) { try { File.Delete(Temp + "\\zalsadex.log"); } catch { } }
            base.Start();
        }
    }

    public class MatlabDaemon : ProcessAsync
    {
        /// <summary>
        /// Timeout is read when Start builds the arguments, so a change only takes effect at the
        /// next start.
        /// </summary>
        public uint Timeout { set; get; } = 3600;

        public MatlabDaemon() : base(Python.CreateProcessStartInfo())
        {
        }

        public override void Start()
        {
            // The arguments are rebuilt on every start rather than in the constructor.
            psi.Arguments = "-u -c \"import zalsadex.compiler; zalsadex.compiler.main()\" --background=True --mldaemontimeout=" + Timeout.ToString() + " --start-matlab-daemon";
            base.Start();
        }

        public void StartDaemon()
        {
            this.Start();
        }

        /// <summary>
        /// Runs a separate compiler process with --stop-matlab-daemon and waits at most 1000 ms for
        /// it. The thread of this instance is left untouched, so IsRunning stays true until the
        /// daemon process itself exits.
        /// </summary>
        public void StopDaemon()
        {
            try
            {
                using (Process p = new Process())
                {
                    p.StartInfo = Python.CreateProcessStartInfo();
                    p.StartInfo.Arguments = "-u -c \"import zalsadex.compiler; zalsadex.compiler.main()\" --background=True --stop-matlab-daemon";
                    p.Start();
                    p.WaitForExit(1000);
                }
            }
            catch { }
        }
    }

    public class PipProcess : ProcessAsync
    {
        public PipProcess(string requirements_txt) : base(Python.CreateProcessStartInfo())
        {
            psi.RedirectStandardError = true;
            psi.RedirectStandardOutput = true;

            // For requirements_txt C:\My Dir\req.txt the arguments end in -r followed by that path
            // in double quotes.
            psi.Arguments = "-u -m pip install --no-input --no-cache-dir -r " + Escape(requirements_txt);
        }
    }
}
