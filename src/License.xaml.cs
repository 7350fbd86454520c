using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Xml.Serialization;
using System.IO;
using System.Security.Cryptography;

namespace LorraRex
{
    /// <summary>
    /// Interaction logic for License.xaml
    /// </summary>
    public partial class License : Window
    {
        #region Static...

        static DirectoryInfo lic = null;
        static string licFile = null;

        #endregion

        #region Constructor...

        public License()
        {
            InitializeComponent();

            if (lic != null)
            {
                string[] licenses = new string[] { "license.lic", "license_en.lic", "license_de.lic" };

                foreach (string lf in licenses)
                {
                    string lic_file = lic.FullName + "\\" + lf;

                    if (File.Exists(lic_file))
                    {
                        licFile = lic_file;
                        break;
                    }
                }
            }

            try
            {
                tbLic.Text = File.ReadAllText(licFile);
            }
            catch { }

            btnAccept.IsEnabled = !string.IsNullOrEmpty(tbLic.Text);
        }

        #endregion

        #region Events

        /// <summary>
        /// Accept license - write access file and close window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            File.WriteAllText(System.IO.Path.Combine(lic.FullName, LicenseHash(licFile) + ".agb"), LicenseHash(licFile));

            DialogResult = true;

            Close();
        }

        /// <summary>
        /// Decline license - close window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDecline_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;

            Close();
        }

        #endregion
        #region LicenseHash

        static string LicenseHash(string licenseFile)
        {
            // Create a new MD5 instance.  
            using (MD5 md5Hash = MD5.Create())
            {
                // Convert the input string to a byte array and compute the hash. 
                string txt = File.ReadAllText(licenseFile, Encoding.UTF8);
                byte[] txtBytes = Encoding.UTF8.GetBytes(txt + "/" + (Environment.MachineName + "/" + Environment.UserName).ToLower());

                byte[] bytes = md5Hash.ComputeHash(txtBytes);

                // Create a new Stringbuilder to collect the bytes and create a string.  
                StringBuilder sBuilder = new StringBuilder();

                // Loop through each byte of the hashed data and format each one as a hexadecimal string.  
                for (int i = 0; i < bytes.Length; i++)
                {
                    sBuilder.Append(bytes[i].ToString("X2"));
                }

                // Return the hexadecimal string.
                return sBuilder.ToString().ToLower();
            }
        }

        #endregion

        #region Check license

        /// <summary>
        /// Check if the current user has agreed to the current version of the license
        /// </summary>
        /// <returns></returns>
        public static bool? CheckLicense()
        {
            DirectoryInfo libdir = new DirectoryInfo(Python.GetPythonPath() + "\\Lib\\site-packages");

            DirectoryInfo zalsadexCfgdir = null;

            foreach (DirectoryInfo di in libdir.GetDirectories("zalsadex*", System.IO.SearchOption.TopDirectoryOnly))
            {
                string zalsadexCfg = System.IO.Path.Combine(di.FullName, "zalsadex\\config\\zalsadex.cfg");

                if (File.Exists(zalsadexCfg))
                {
                    zalsadexCfgdir = new DirectoryInfo(System.IO.Path.Combine(di.FullName, "zalsadex\\config"));
                    break;
                }

                zalsadexCfg = System.IO.Path.Combine(di.FullName, "config\\zalsadex.cfg");

                if (File.Exists(zalsadexCfg))
                {
                    zalsadexCfgdir = new DirectoryInfo(System.IO.Path.Combine(di.FullName, "config"));
                    break;
                }
            }

            if (zalsadexCfgdir == null)
                return null;

            lic = new DirectoryInfo(zalsadexCfgdir.FullName + "\\license");

            {
                string[] licenses = new string[] { "license.lic", "license_en.lic", "license_de.lic" };

                foreach (string lf in licenses)
                {
                    string lic_file = lic.FullName + "\\" + lf;

                    if (File.Exists(lic_file))
                    {
                        licFile = lic_file;
                        break;
                    }
                }
            }

            return File.Exists(System.IO.Path.Combine(lic.FullName, LicenseHash(licFile) + ".agb"));
        }

        #endregion
    }
}
