using System;
using System.Windows;

namespace LorraRex
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        /// <summary>
        /// Shows the program's name, icon and versions.
        /// </summary>
        /// <param name="zalsadex">Version of the program, or null</param>
        /// <param name="python">Version of Python, or null</param>
        /// <param name="git">Git revision, or null</param>
        public About(Version zalsadex, Version python, string git)
        {
            Icon = App.GetIcon();
            InitializeComponent();
            imgIcon.Source = Icon;
            ccVersions.Content = App.CreateVersionBox(zalsadex, python, git);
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
