/*
 * A lazily created single instance gathers the tool, runtime and Windows versions once, in its
 * constructor, and host code can fill in the settable entries afterwards. Two handlers, one for
 * application-domain exceptions and one for WPF dispatcher exceptions, both pass the exception
 * text to WriteFile. WriteFile shows an error box, lays the versions out as an aligned list,
 * writes the report to a timestamped log and opens it. Only the dispatcher handler marks the
 * exception handled and shuts the application down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Threading;

namespace LorraRex
{
    public sealed class CrashReport
    {
        /// <summary>
        /// Returns zero on success, and the constructor replaces the fallback Windows version only
        /// in that case.
        /// </summary>
        [DllImport("ntdll.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [SecurityCritical]
        internal static extern int RtlGetVersion(ref OSVERSIONINFOEX versionInfo);

        /// <summary>
        /// Field order and the 128-character CSDVersion buffer set the marshalled layout that
        /// RtlGetVersion fills, and OSVersionInfoSize must hold that layout's size before the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct OSVERSIONINFOEX
        {
            internal int OSVersionInfoSize;
            internal int MajorVersion;
            internal int MinorVersion;
            internal int BuildNumber;
            internal int PlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            internal string CSDVersion;
            internal ushort ServicePackMajor;
            internal ushort ServicePackMinor;
            internal short SuiteMask;
            internal byte ProductType;
            internal byte Reserved;
        }

        private static readonly Lazy<CrashReport> lazy = new Lazy<CrashReport>(() => new CrashReport());
        public static CrashReport Instance { get { return lazy.Value; } }

        public Version VersionZalsadex { get; set; }
        public Version VersionPython { get; set; }
        public Version VersionFramework { get; private set; }
        /// <summary>
        /// Starts from Environment.OSVersion, so a value is present even when the native call fails
        /// or throws, which WriteFile relies on when it formats Windows without a null check.
        /// </summary>
        public Version VersionWindows { get; private set; } = Environment.OSVersion.Version;
        public string Git { get; set; }
        public string Matlab { get; set; }
        public bool? Edge { get; set; }

        private CrashReport()
        {
            // Any failure here is swallowed. If the file version does not parse, VersionFramework
            // is never reached, so both stay null and are left out of the report.
            try
            {
                //Version
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                VersionZalsadex = new Version(info.FileVersion);
                VersionFramework = new Version(FileVersionInfo.GetVersionInfo(typeof(int).Assembly.Location).ProductVersion);

                OSVERSIONINFOEX osInfo = new OSVERSIONINFOEX();
                osInfo.OSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
                if (RtlGetVersion(ref osInfo) == 0)
                {
                    VersionWindows = new Version(osInfo.MajorVersion, osInfo.MinorVersion, osInfo.BuildNumber);
                }
            }
            catch
            {
            }
        }

        public void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            WriteFile(e.ExceptionObject.ToString());
        }

        public void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            WriteFile(e.Exception.ToString());

            // Marking the exception handled stops WPF's default crash behaviour, and Shutdown(2)
            // then ends the application with exit code 2 once the report has been written.
            e.Handled = true;
            Application.Current.Shutdown(2);
        }

        private void WriteFile(string exception)
        {
            // The message box blocks until it is dismissed, so the log is written and opened only
            // after the user clicks OK.
            MessageBox.Show("An unknown error has occurred!", "Crash report", MessageBoxButton.OK, MessageBoxImage.Error);

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Crash report LorraRex");
            sb.AppendLine();

            sb.AppendLine("Information:");
            Dictionary<string, string> data = new Dictionary<string, string>();
            if (VersionZalsadex != null)
            {
                data.Add("ZALSADEX", VersionZalsadex.ToString());
            }
            if (VersionPython != null)
            {
                data.Add("Python", VersionPython.ToString());
            }
            if (!string.IsNullOrEmpty(Git))
            {
                data.Add("Commit", Git);
            }
            if (!string.IsNullOrEmpty(Matlab))
            {
                data.Add("Matlab", Matlab);
            }
            if (VersionFramework != null)
            {
                data.Add("Framework", VersionFramework.ToString());
            }
            // A null Edge means unknown and is left out; otherwise the report shows True or False.
            if (Edge != null)
            {
                data.Add("Edge", Edge.Value.ToString());
            }
            data.Add("Windows", VersionWindows.ToString());
            // Windows is always added, so data is never empty when Max runs.
            int max = data.Keys.Max(s => s.Length);

            foreach (KeyValuePair<string, string> keyValue in data)
            {
                string spacing = " - " + keyValue.Key + ":";
                // This pads each key to one space past the longest key. With ZALSADEX (8) and
                // Framework (9), max is 9, so ZALSADEX gets 2 spaces and Framework gets 1, and both
                // values start at column 14.
                for (int i = keyValue.Key.Length; i < max + 1; i++)
                {
                    spacing += " ";
                }
                sb.AppendLine(spacing + keyValue.Value);
            }

            sb.AppendLine();
            sb.AppendLine("Exception:");
            sb.AppendLine(exception);

            // The name carries the time to the second, so two crashes within the same second share
            // a path, and the later report overwrites the earlier one.
            string logFile = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\zalsadex-crash-" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".log";
            System.IO.File.WriteAllText(logFile, sb.ToString());
            System.Diagnostics.Process.Start(logFile);
        }
    }
}
