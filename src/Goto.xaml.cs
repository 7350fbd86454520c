/*
 * Shows a modal prompt whose title and caption are the given text and whose spinner is limited to
 * min..max; the chosen number is returned through Value.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorraRex {
  public partial class Goto : Window {
    private static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int), typeof(Goto), new PropertyMetadata(1));
    public Goto(string text, int min = 1, int max = 100) {
      this.Icon = App.GetIcon();
      // The window is its own DataContext so that the XAML binding to Value resolves against this
      // instance.
      this.DataContext = this;
      this.InitializeComponent();
      this.Title = text;
      this.lblNr.Text = text;
      this.udNr.Minimum = min;
      this.udNr.Maximum = max;
    }
    public int Value {
      get { return (int)this.GetValue(ValueProperty); }
      set { this.SetValue(ValueProperty, value); }
    }
    private void ButtonOk_Click(object sender, RoutedEventArgs e) {
      this.DialogResult = true;
      this.Close();
    }
  }
}
