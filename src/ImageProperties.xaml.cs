/*
 * Previews an image file and builds the markup block that inserts it: an image tag, an optional
 * properties block with height and width in pixels or percent, then the file path. The path is
 * made relative when it lies inside the given directory. The constructor starts both sizes at the
 * bitmap's pixel dimensions. Code reads the checkboxes, spinners and unit lists each time it is
 * read.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace LorraRex {
  public partial class ImageProperties : Window {
    private string file;
    private string dir;
    public ImageProperties(string image, string path) {
      this.Icon = App.GetIcon();
      this.file = image;
      this.dir = path;
      // A trailing backslash makes the prefix test and Substring in Code cut cleanly; for example,
      // dir C:\exam and file C:\exam\a.png give a.png.
      if (this.dir != null && !this.dir.EndsWith("\\")) {
        this.dir += "\\";
      }
      this.InitializeComponent();
      BitmapImage Myimage = new BitmapImage();
      Myimage.BeginInit();
      // With OnLoad, the whole file is read during EndInit, so the file is not held open
      // afterwards.
      Myimage.CacheOption = BitmapCacheOption.OnLoad;
      Myimage.UriSource = new Uri(image);
      Myimage.EndInit();
      this.imgPreview.Source = Myimage;
      this.udHeight.Value = Myimage.PixelHeight;
      this.udWidth.Value = Myimage.PixelWidth;
    }
    public string Code {
      get {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("@image@");
        if (this.cbPropHeight.IsChecked == true || this.cbPropWidth.IsChecked == true) {
          sb.AppendLine("\t@properties@");
          if (this.cbPropHeight.IsChecked == true) {
            sb.AppendLine("\t\theight=" + this.udHeight.Value.ToString() + ((this.cbHeightUnit.SelectedItem as ComboBoxItem).Content as string == "Pixel" ? "px" : "%") );
          }
          if (this.cbPropWidth.IsChecked == true) {
            sb.AppendLine("\t\twidth=" + this.udWidth.Value.ToString() + ((this.cbWidthUnit.SelectedItem as ComboBoxItem).Content as string == "Pixel" ? "px" : "%"));
          }
          sb.AppendLine("\t@;properties@");
        }
        if(this.dir != null && this.file.StartsWith(this.dir)) {
          sb.AppendLine("\t" + this.file.Substring(this.dir.Length) );
        } else {
          sb.AppendLine("\t" + this.file);
        }
        sb.AppendLine("@;image@");
        return sb.ToString();
      }
    }
    private void ButtonOk_Click(object sender, RoutedEventArgs e) {
      this.DialogResult = true;
      this.Close();
    }
  }
}
