using DocumentFormat.OpenXml;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Windows;
using System.Windows.Controls;

namespace LorraRex
{
    /// <summary>
    /// Interaction logic for MatlabInfo.xaml
    /// </summary>
    public partial class MatlabInfo : Window
    {
        /// <summary>
        /// Shows information about the selected Matlab installation version.
        /// </summary>
        /// <param name="pyver">Python version, to find compatible matlab version</param>
        /// <param name="mlpath">The selected Matlab installation path</param>
        public MatlabInfo(Version pyver, string mlpath)
        {
            Icon = App.GetIcon();
            this.DataContext = this;
            InitializeComponent();
            lvMatlabVersions.ItemsSource = MatlabVersion.GetMatlabInstallations(pyver, mlpath);
        }

        /// <summary>
        /// Gets the matlab version selected by the user.
        /// </summary>
        public MatlabVersion InstallVersion
        {
            get;
            private set;
        }

        /// <summary>
        /// Shows compatibility mapping
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://www.mathworks.com/content/dam/mathworks/mathworks-dot-com/support/sysreq/files/python-compatibility.pdf");
        }

        /// <summary>
        /// After the installation is selected, the user can click install.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnInstall_Click(object sender, RoutedEventArgs e)
        {
            if (lvMatlabVersions.SelectedValue == null) return;
            this.InstallVersion = (MatlabVersion)lvMatlabVersions.SelectedValue;
            DialogResult = true;
            Close();
        }

    /// <summary>
    /// Changing the selected version
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void lvMatlabVersions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btnInstall.IsEnabled = (lvMatlabVersions.SelectedValue != null);
        }
    }
}
