using System.Windows;
using System.Windows.Controls;

namespace LorraRex
{
    /// <summary>
    /// Interaction logic for NewPackage.xaml
    /// </summary>
    public partial class NewPackage : Window
    {
        public NewPackage()
        {
            Icon = App.GetIcon();
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the package's name
        /// </summary>
        public string Text
        {
            get
            {
                return this.tbNewPackageName.Text;
            }
            set
            {
                this.tbNewPackageName.Text = value;
            }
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
