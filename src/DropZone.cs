/*
 * WPF control that draws a bordered box showing a label and its X/Y coordinates, marking a
 * selectable rectangular region. Dependency properties drive the visuals: IsSelected swaps border
 * and text brushes, X and Y share a callback that rewrites the coordinate text, and Label is
 * data-bound to the upper text block. An optional context menu is built in the constructor from a
 * flags value, and every item funnels through one click handler that re-raises ContextMenuClick.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace LorraRex {
  public class DropZone : UserControl {
    public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(DropZone), new PropertyMetadata(false, new PropertyChangedCallback(isSelectedProperty_Changed)));
    /// <summary>
    /// X and Y default to 0 and share one change callback, so editing either refreshes the
    /// coordinate text.
    /// </summary>
    public static readonly DependencyProperty XProperty = DependencyProperty.Register("X", typeof(int), typeof(DropZone), new PropertyMetadata(0, new PropertyChangedCallback(PositionProperty_Changed)));
    public static readonly DependencyProperty YProperty = DependencyProperty.Register("Y", typeof(int), typeof(DropZone), new PropertyMetadata(0, new PropertyChangedCallback(PositionProperty_Changed)));
    public static readonly DependencyProperty IDProperty = DependencyProperty.Register("ID", typeof(int), typeof(DropZone), new PropertyMetadata(0));
    public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(DropZone), new PropertyMetadata("DropZone"));
    /// <summary>
    /// Values are distinct bits so they combine; All is 7, giving every menu item.
    /// </summary>
    [Flags]
    public enum ContextMenuOptions {
      None = 0,
      Position = 1,
      Delete = 2,
      Crop = 4,
      All = Position | Delete | Crop
    }

    /// <summary>
    /// Subscribers get the clicked MenuItem as sender, not the DropZone, and read its Tag to learn
    /// which ContextMenuCommand was chosen.
    /// </summary>
    public delegate void DropZoneContextmenuHandle(object sender, RoutedEventArgs e);
    public event DropZoneContextmenuHandle ContextMenuClick;
    private TextBlock tbLabel;
    private TextBlock tbXY;

    public enum ContextMenuCommand { SetPosition, Delete, Crop }
    /// <summary>
    /// Selected text is opaque red; unselected text is blue at alpha 128, about half transparent.
    /// </summary>
    private Brush brushSelected = new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));
    private Brush brushNotSelected = new SolidColorBrush(Color.FromArgb(128, 0, 0, 255));
    public DropZone(ContextMenuOptions contextMenu = ContextMenuOptions.None) {
      Height = 100;
      Width = 200;
      BorderBrush = Brushes.Blue;
      BorderThickness = new Thickness(2);

      // create context menu
      if (contextMenu != ContextMenuOptions.None) {
        ContextMenu = new ContextMenu();
        // Bit test per option: with Position | Crop (5), 5 & Delete (2) is 0, so Delete is
        // skipped.
        if ((contextMenu & ContextMenuOptions.Position) == ContextMenuOptions.Position) {
          MenuItem mi1 = new MenuItem() { Header = "Set Position", Tag = ContextMenuCommand.SetPosition };
          mi1.Click += Mi_Click;
          ContextMenu.Items.Add(mi1);
        }
        if ((contextMenu & ContextMenuOptions.Delete) == ContextMenuOptions.Delete) {
          MenuItem mi2 = new MenuItem() { Header = "Delete", Tag = ContextMenuCommand.Delete };
          mi2.Click += Mi_Click;
          ContextMenu.Items.Add(mi2);
        }
        if ((contextMenu & ContextMenuOptions.Crop) == ContextMenuOptions.Crop) {
          MenuItem mi3 = new MenuItem() { Header = "Crop image", Tag = ContextMenuCommand.Crop };
          mi3.Click += Mi_Click;
          ContextMenu.Items.Add(mi3);
        }
      }

      // transparent background for clicking!
      Background = new SolidColorBrush(Color.FromArgb(1, 255, 255, 255));

      tbLabel = new TextBlock() { HorizontalAlignment = HorizontalAlignment.Center, Text = "DropZone", Foreground = brushNotSelected };
      // Initial text matches X = Y = 0 because change callbacks do not run for default values.
      tbXY = new TextBlock() { HorizontalAlignment = HorizontalAlignment.Center, Text = "X: 0\nY: 0", Foreground = brushNotSelected };

      // Binding to this instance keeps the label text in step with Label; the coordinate block is
      // not bound and relies on PositionProperty_Changed.
      Binding binding = new Binding("Label") { Source = this };
      tbLabel.SetBinding(TextBlock.TextProperty, binding);
      StackPanel sp = new StackPanel() { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Orientation = Orientation.Vertical };
      sp.Children.Add(tbLabel);
      sp.Children.Add(tbXY);
      AddChild(sp);
    }

    /// <summary>
    /// Example: X 10, Y 20 with the constructor's 200 by 100 size gives Rect(10, 20, 200, 100).
    /// </summary>
    public static implicit operator Rect(DropZone a) => new Rect(a.X, a.Y, a.Width, a.Height);

    public bool IsSelected {
      get { return (bool)GetValue(IsSelectedProperty); }
      set { SetValue(IsSelectedProperty, value); }
    }
    private static void isSelectedProperty_Changed(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e) {
      var w = (DropZone)d;
      w.BorderBrush = ((bool)e.NewValue ? Brushes.Red : Brushes.Blue);
      w.tbLabel.Foreground = ((bool)e.NewValue ? w.brushSelected : w.brushNotSelected);
      w.tbXY.Foreground = ((bool)e.NewValue ? w.brushSelected : w.brushNotSelected);
    }

    public int X {
      get { return (int)GetValue(XProperty); }
      set { SetValue(XProperty, value); }
    }
    public int Y {
      get { return (int)GetValue(YProperty); }
      set { SetValue(YProperty, value); }
    }
    private static void PositionProperty_Changed(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e) {
      var w = (DropZone)d;
      w.tbXY.Text = "X: " + w.X + "\nY: " + w.Y + "";
    }
    public int ID {
      get { return (int)GetValue(IDProperty); }
      set { SetValue(IDProperty, value); }
    }
    public string Label {
      get { return (string)GetValue(LabelProperty); }
      set { SetValue(LabelProperty, value); }
    }

    public Point Position {
      get => new(X, Y);
      // Fractions truncate toward zero: (12.7, 3.2) sets X 12 and Y 3; X is set first, so the text
      // callback runs once per changed coordinate.
      set { X = (int)value.X; Y = (int)value.Y; }
    }

    private void Mi_Click(object sender, RoutedEventArgs e) {
      // With no subscribers the click is ignored.
      if (ContextMenuClick != null) ContextMenuClick(sender, e);
    }

  }
}
