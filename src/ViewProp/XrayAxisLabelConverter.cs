using System;
using System.Windows.Data;
using System.Globalization;

namespace ViewProp
{
    /// <summary>
    /// Turns an axis tick value, read as a base-10 exponent, into a letter for its decade and a
    /// scaled number with one decimal.
    /// </summary>
    public class XrayAxisLabelConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // There are lots of ticks each with an assigned value. value here is the double value of the tick.
            // 10^x for x = -7 is B1.
            if (value != null) {
                string par = string.Empty;
                double dbl = 0;
                if (value is string) {
                    dbl = double.Parse((string)value);
                }
                else {
                    dbl = (double)value;
                }
                // Example: a tick of -6.5 gives 3.16e-7, which is below 1e-06, so B, and times 1e7
                // gives 3.16.
                dbl = Math.Pow(10.0, dbl);
                if (dbl < 1.0e-07) {
                    par = "A";
                    dbl *= 1e+8;
                }
                else if (dbl < 1e-06) {
                    par = "B";
                    dbl *= 1e+7;
                }
                else if (dbl < 1e-05) {
                    par = "C";
                    dbl *= 1e+6;
                }
                else if (dbl < 1e-04) {
                    par = "M";
                    dbl *= 1e+5;
                }
                else {
                    par = "X";
                    dbl *= 1e+4;
                }
                // Subtracting 0.05 before one-decimal formatting keeps the value from rounding up:
                // 3.16 becomes 3.11 and shows as B3.1, not B3.2.
                dbl -= 0.05;
                return String.Format("{0}{1:0.0}", par, dbl);
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
