using System;
using System.Collections.Generic;
using System.Security.AccessControl;

namespace LorraRex
{
    /// <summary>
    /// Information about a matlab installation.
    /// </summary>
    public class MatlabVersion
    {
        /// <summary>
        /// Shortname of the release. e. g. R2021b.
        /// </summary>
        public string Release { get; set; }

        /// <summary>
        /// Version number of the release e.g. 9.11
        /// </summary>
        public Version Version { get; set; }

        /// <summary>
        /// Installation path
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Set to true, if this release is the currently selected matlab installation.
        /// </summary>
        public bool Installed { get; set; }

        /// <summary>
        /// True, if the release data is valid, for (python compatible) releases.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return !string.IsNullOrEmpty(Release) && Version.Major > 8 && !string.IsNullOrEmpty(Path); 
            }
        }

        /// <summary>
        /// If installed, the uri of the icon, otherwise null.
        /// </summary>
        public string IconUri
        {
            get => Installed ? "pack://application:,,,/examU;component/Resources/ok.png" : null;
        }

        /// <summary>
        /// Gets all valid matlab installations that are compatible with the given python version.
        /// </summary>
        /// <param name="pyver">Version of the python installation to show compatible matlab releases.</param>
        /// <param name="mlpath">The currently selected matlab installation's path.</param>
        /// <returns>List of all matlab installations.</returns>
        public static List<MatlabVersion> GetMatlabInstallations(Version pyver, string mlpath = null)
        {
            List<MatlabVersion> list = new List<MatlabVersion>();
            Microsoft.Win32.RegistryKey key = null;

            try
            {
                Version minVersion = new Version(9, pyver.Minor == 6 ? 3 : (pyver.Minor == 7 ? 6 : 9));
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MathWorks\MATLAB", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey);
                if (key != null)
                {
                    foreach (string subKeyName in key.GetSubKeyNames())
                    {
                        MatlabVersion version = new MatlabVersion();
                        if (!Version.TryParse(subKeyName, out Version parsed)) continue;
                        version.Version = parsed;

                        using (Microsoft.Win32.RegistryKey subkey = key.OpenSubKey(subKeyName))
                        {
                            version.Path = subkey.GetValue("MATLABROOT") as string;
                        }

                        if (!string.IsNullOrEmpty(version.Path))
                        {
                            int last = version.Path.LastIndexOf('\\');
                            if (last > 0)
                                version.Release = version.Path.Substring(last + 1);
                            if(!string.IsNullOrEmpty(mlpath))
                                version.Installed = mlpath.StartsWith(version.Path);
                        }

                        if (version.IsValid && version.Version >= minVersion)
                            list.Add(version);
                    }
                }
            }
            catch { }
            finally
            {
                if (key != null) key.Close();
            }

            return list;
        }
    }
}
