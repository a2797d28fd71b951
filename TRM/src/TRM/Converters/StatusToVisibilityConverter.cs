/*
 * Maps a boolean to a grid row or column size. True gives a star size weighted by the integer in
 * the converter parameter, while false or null gives zero absolute size. ConvertBack maps only
 * that exact star size back to true.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TRM.Converters
{
    public class StatusToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int convertedValue;
            // A parameter that is not an integer leaves the weight at 0, so true then yields 0*.
            int.TryParse(parameter.ToString(), out convertedValue);

            if (Equals(value, null))
            {
                return new GridLength(0, GridUnitType.Absolute);
            }

            return (bool)(value)
                ? new GridLength(convertedValue, GridUnitType.Star)
                : new GridLength(0, GridUnitType.Absolute);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is GridLength)
            {
                int convertedValue;
                int.TryParse(parameter.ToString(), out convertedValue);

                var gridLengthValue = (GridLength)value;
                // With parameter "2", only GridLength 2* returns true; 2 absolute or 3* fall
                // through to false.
                if (gridLengthValue.GridUnitType == GridUnitType.Star && gridLengthValue.Value == convertedValue)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
