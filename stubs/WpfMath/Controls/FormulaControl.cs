// Stand-in for WpfMath written for this project: shows the formula source as plain text.
using System.Windows;
using System.Windows.Controls;

namespace WpfMath.Controls
{
    /// <summary>
    /// Displays Formula unrendered, as the TeX text it is, by making it the content.
    /// </summary>
    public class FormulaControl : ContentControl
    {
        public static readonly DependencyProperty FormulaProperty = DependencyProperty.Register(
            "Formula", typeof(string), typeof(FormulaControl),
            new FrameworkPropertyMetadata("", (d, e) => ((FormulaControl)d).Content = e.NewValue));

        public string Formula
        {
            get => (string)GetValue(FormulaProperty);
            set => SetValue(FormulaProperty, value);
        }
    }
}
