using System;
using System.Windows.Data;

namespace ViewProp
{
  /// <summary>
  /// This converter allow binding to a boolean property, and inverting the value it gets and/or passes back.
  /// Thus, it can be used to negate the value of boolean properties in XAML.
  /// </summary>
  public class BoolInverterConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value is Boolean)
      {
        return !((Boolean)value);
      }
      // Values that are not Boolean pass through unchanged.
      return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value is Boolean)
      {
        return !((Boolean)value);
      }
      return value;
    }
  }
}
