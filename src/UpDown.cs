using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace LorraRex {
  /// <summary>
  /// A number box with an up and a down button, the base of <see cref="IntegerUpDown"/> and <see cref="DoubleUpDown"/>.
  /// </summary>
  public abstract class UpDown : UserControl {
    protected TextBox textBox = new TextBox() { MinWidth = 40, VerticalContentAlignment = VerticalAlignment.Center };

    /// <summary>
    /// Fires when the value changes.
    /// </summary>
    public event ValueChangedHandle ValueChanged;

    protected UpDown() {
      RepeatButton up = new RepeatButton() { Content = "▲", FontSize = 7, Padding = new Thickness(3, 0, 3, 0), Focusable = false };
      RepeatButton down = new RepeatButton() { Content = "▼", FontSize = 7, Padding = new Thickness(3, 0, 3, 0), Focusable = false };
      up.Click += (sender, e) => Step(1);
      down.Click += (sender, e) => Step(-1);
      textBox.LostFocus += (sender, e) => Commit();
      textBox.PreviewKeyDown += (sender, e) => {
        if (e.Key == Key.Enter) Commit();
        if (e.Key == Key.Up || e.Key == Key.Down) {
          Step(e.Key == Key.Up ? 1 : -1);
          e.Handled = true;
        }
      };

      Grid grid = new Grid();
      grid.ColumnDefinitions.Add(new ColumnDefinition());
      grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
      grid.RowDefinitions.Add(new RowDefinition());
      grid.RowDefinitions.Add(new RowDefinition());
      Grid.SetRowSpan(textBox, 2);
      Grid.SetColumn(up, 1);
      Grid.SetColumn(down, 1);
      Grid.SetRow(down, 1);
      grid.Children.Add(textBox);
      grid.Children.Add(up);
      grid.Children.Add(down);
      Content = grid;
    }

    /// <summary>
    /// Takes the typed number as value if it is one, and shows the value.
    /// </summary>
    protected abstract void Commit();

    /// <summary>
    /// Adds one (direction 1) or takes one away (direction -1) within the range.
    /// </summary>
    protected abstract void Add(int direction);

    /// <summary>
    /// Shows the new value and raises <see cref="ValueChanged"/>.
    /// </summary>
    protected void OnValueChanged(string text) {
      textBox.Text = text;
      ValueChanged?.Invoke(this, EventArgs.Empty);
    }

    private void Step(int direction) {
      Commit();
      Add(direction);
    }
  }

  /// <summary>
  /// A number box for whole numbers.
  /// </summary>
  public class IntegerUpDown : UpDown {
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int), typeof(IntegerUpDown), new PropertyMetadata(0, new PropertyChangedCallback(ValueProperty_Changed), new CoerceValueCallback(ValueProperty_Coerce)));
    public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(int), typeof(IntegerUpDown), new PropertyMetadata(0, new PropertyChangedCallback(RangeProperty_Changed)));
    public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(int), typeof(IntegerUpDown), new PropertyMetadata(int.MaxValue, new PropertyChangedCallback(RangeProperty_Changed)));

    public IntegerUpDown() {
      textBox.Text = Value.ToString();
    }

    public int Value {
      get { return (int)GetValue(ValueProperty); }
      set { SetValue(ValueProperty, value); }
    }
    public int Minimum {
      get { return (int)GetValue(MinimumProperty); }
      set { SetValue(MinimumProperty, value); }
    }
    public int Maximum {
      get { return (int)GetValue(MaximumProperty); }
      set { SetValue(MaximumProperty, value); }
    }

    protected override void Commit() {
      int value;
      if (int.TryParse(textBox.Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value)) Value = value;
      textBox.Text = Value.ToString();
    }

    protected override void Add(int direction) {
      // the check keeps Value + 1 and Value - 1 inside the int range
      if (direction > 0 ? Value < Maximum : Value > Minimum) Value += direction;
    }

    private static void ValueProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      ((IntegerUpDown)d).OnValueChanged(e.NewValue.ToString());
    }
    private static object ValueProperty_Coerce(DependencyObject d, object value) {
      var w = (IntegerUpDown)d;
      return Math.Max(w.Minimum, Math.Min(w.Maximum, (int)value));
    }
    private static void RangeProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      d.CoerceValue(ValueProperty);
    }
  }

  /// <summary>
  /// A number box for decimal numbers.
  /// </summary>
  public class DoubleUpDown : UpDown {
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(DoubleUpDown), new PropertyMetadata(0.0, new PropertyChangedCallback(ValueProperty_Changed), new CoerceValueCallback(ValueProperty_Coerce)));
    public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(DoubleUpDown), new PropertyMetadata(0.0, new PropertyChangedCallback(RangeProperty_Changed)));
    public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(DoubleUpDown), new PropertyMetadata(double.MaxValue, new PropertyChangedCallback(RangeProperty_Changed)));

    public DoubleUpDown() {
      textBox.Text = Value.ToString();
    }

    public double Value {
      get { return (double)GetValue(ValueProperty); }
      set { SetValue(ValueProperty, value); }
    }
    public double Minimum {
      get { return (double)GetValue(MinimumProperty); }
      set { SetValue(MinimumProperty, value); }
    }
    public double Maximum {
      get { return (double)GetValue(MaximumProperty); }
      set { SetValue(MaximumProperty, value); }
    }

    protected override void Commit() {
      double value;
      if (double.TryParse(textBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value) && !double.IsNaN(value)) Value = value;
      textBox.Text = Value.ToString();
    }

    protected override void Add(int direction) {
      if (direction > 0 ? Value < Maximum : Value > Minimum) Value += direction;
    }

    private static void ValueProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      ((DoubleUpDown)d).OnValueChanged(e.NewValue.ToString());
    }
    private static object ValueProperty_Coerce(DependencyObject d, object value) {
      var w = (DoubleUpDown)d;
      return Math.Max(w.Minimum, Math.Min(w.Maximum, (double)value));
    }
    private static void RangeProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      d.CoerceValue(ValueProperty);
    }
  }
}
