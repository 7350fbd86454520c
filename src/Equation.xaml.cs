/*
 * Dialog for typing an equation; Code wraps the text in dollar signs when the inline option is
 * checked, otherwise in a \[ \] display block with line breaks.
 */
using System.Windows;
using System.Windows.Controls;

namespace LorraRex {
  /// <summary>
  /// Interaction logic for Equation.xaml
  /// </summary>
  public partial class Equation : Window, ICodeInsert {
    public Equation(string temp) {
      Icon = App.GetIcon();
      InitializeComponent();
    }
    public string Code {
      get {
        // IsChecked is nullable, so null counts as not inline.
        if (rbInsertInline.IsChecked == true) {
          return "$" + tbEquation.Text + "$";
        } else {
          return "\\[\n" + tbEquation.Text + "\n\\]\n";
        }
      }
    }
    private void ButtonOk_Click(object sender, RoutedEventArgs e) {
      DialogResult = true;
      Close();
    }

    public bool Dialog() {
      return ShowDialog() == true;
    }
  }
}
