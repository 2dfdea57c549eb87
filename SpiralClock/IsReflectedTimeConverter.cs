/*
 * Value converter that reports whether a DateTime lies in the second half of either twelve-hour
 * cycle.
 */
using System;
using System.Windows.Data;

namespace SpiralClock
{
    public class IsReflectedTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var time = (DateTime)value;
            // 19:30 gives 19 % 12 = 7, not below 6, so true; hours 0–5 and 12–17 give false.
            if ((time.Hour % 12) < 6)
                return false;
            else
                return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
