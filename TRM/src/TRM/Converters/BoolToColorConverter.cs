using System;
using System.Globalization;
using Xamarin.Forms;

namespace TRM.Converters
{
    /// <summary>
    /// Colours a button's text by its enabled flag: true gives PrimaryColor, false
    /// DisabledTextColor (both application resources).
    /// </summary>
    public class BoolToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (Color)Application.Current.Resources[value is true ? "PrimaryColor" : "DisabledTextColor"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
