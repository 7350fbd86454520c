/*
 * Collects answer rows with correct flags in a grid bound to lstTFV, then turns them, along with
 * points, options and layout, into one chooseans markup line. Validate runs at startup and after
 * most grid events, so OK is enabled only while the rows qualify. Dialog shows the window modally
 * and reports whether OK closed it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace LorraRex {
  public partial class InputChooseans : Window, ICodeInsert {
    private List<TrueFalseValue> lstTFV = new List<TrueFalseValue>();
    public InputChooseans() {
      this.Icon = App.GetIcon();
      this.DataContext = this;
      this.InitializeComponent();
      this.cbDisplay.SelectedIndex = 0;
      // Each of these grid events reruns Validate, so the OK state follows added rows, edits, cell
      // moves and row removal.
      this.dataGrid.AddingNewItem += delegate {
        this.Validate();
      };
      this.dataGrid.CellEditEnding += delegate {
        this.Validate();
      };
      this.dataGrid.CurrentCellChanged += delegate {
        this.Validate();
      };
      this.dataGrid.InitializingNewItem += delegate {
        this.Validate();
      };
      this.dataGrid.RowEditEnding += delegate {
        this.Validate();
      };
      this.dataGrid.SelectionChanged += delegate {
        this.Validate();
      };
      this.dataGrid.UnloadingRow += delegate {
        this.Validate();
      };
      this.dataGrid.ItemsSource = this.lstTFV;
      this.Validate();
    }
    public string Code {
      get {
        // For example, points 2 with row "a" marked correct and row "b" not, and nothing else set,
        // gives @chooseans(2,["a","b"],[1],display=VERTICAL)@. The correct indexes are 1-based row
        // positions.
        string code = "@chooseans(" + this.udPoints.Value + ",[";
        List<string> idx = new List<string>();
        for (int i = 0; i < this.lstTFV.Count; i++) {
          if (i > 0) {
            code += ",";
          }
          code += "\"" + this.lstTFV[i].Value + "\"";
          if (this.lstTFV[i].TF) {
            idx.Add((i + 1).ToString());
          }
        }
        code += "],[" + string.Join(",", idx) + "]";
        if(this.cbNone.IsChecked == true) {
          code += ",noneoftheabove=True";
        }
        if (this.cbShuffle.IsChecked == true) {
          code += ",shuffle=True";
        }
        // Index 0 and no selection (-1) both fall to the default, so a display option is always
        // written.
        switch (this.cbDisplay.SelectedIndex) {
          case 1:
            code += ",display=HORIZONTAL";
            break;
          case 2:
            code += ",display=DROPDOWN";
            break;
          default:
            code += ",display=VERTICAL";
            break;
        }
        if (this.rbCHMulti.IsChecked == true) {
          code += ",multi=True";
        }
        return code + ")@";
      }
    }
    private void ButtonOk_Click(object sender, RoutedEventArgs e) {
      this.DialogResult = true;
      this.Close();
    }
    private void Validate() {
      int answers = 0;
      int correct = 0;
      for (int i = 0; i < this.lstTFV.Count; i++) {
        if (!string.IsNullOrEmpty(this.lstTFV[i].Value) && !string.IsNullOrWhiteSpace(this.lstTFV[i].Value)) {
          answers++;
        }
        if (this.lstTFV[i].TF) {
          correct++;
        }
      }
      // OK needs at least two non-blank answers and at least one correct flag. The two counts are
      // independent, so a flagged blank row still counts as correct.
      this.btnOK.IsEnabled = answers > 1 && correct > 0;
    }
    public bool Dialog() {
      return this.ShowDialog() == true;
    }
  }
}
