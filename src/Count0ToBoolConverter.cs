/*
 * Maps a bound value to true only when it is an int equal to zero; any other type gives false, and
 * converting back always yields null.
 */
using System;

namespace LorraRex {
  public class Count0ToBoolConverter : System.Windows.Data.IValueConverter {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      if (value.GetType() == typeof(int)) return (int)value == 0;
      return false;
    }
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      return null;
    }
  }
}
