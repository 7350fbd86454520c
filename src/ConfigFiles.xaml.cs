using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace LorraRex
{
    /// <summary>
    /// Interaction logic for ConfigFiles.xaml
    /// </summary>
    public partial class ConfigFiles : Window
    {
        private readonly string folder;

        /// <summary>
        /// Lists the files in the folder of the settings file.
        /// </summary>
        public ConfigFiles()
        {
            Icon = App.GetIcon();
            InitializeComponent();
            folder = Path.GetDirectoryName(GlobalOptions.Instance.Filename);
            foreach (string file in Directory.GetFiles(folder))
            {
                lbFiles.Items.Add(Path.GetFileName(file));
            }
        }

        /// <summary>
        /// Opens the selected file with the program registered for it, or else with Notepad.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonOpen_Click(object sender, RoutedEventArgs e)
        {
            if (lbFiles.SelectedItem == null) return;
            string file = Path.Combine(folder, (string)lbFiles.SelectedItem);
            try
            {
                Process.Start(file);
            }
            catch (Win32Exception)
            {
                // No program is registered for the file type (as for session.lst); all these
                // files are text.
                Process.Start("notepad.exe", "\"" + file + "\"");
            }
        }

        /// <summary>
        /// The open button works only with a selected file.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lbFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btnOpen.IsEnabled = lbFiles.SelectedItem != null;
        }

        /// <summary>
        /// Event fired when the Ok button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
