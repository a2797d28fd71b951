using System;
using System.Globalization;
using Common.Localizations;
using Fenberio.TraceViewer.Models;
using Xamarin.Forms;
using ViewportUnits = Fenberio.TraceViewer.Utilities.TraceUtil.Viewport.ViewportUnits;

namespace Fenberio.TraceViewer.Converters
{
    public class NotBool : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(bool)value;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(bool)value;
    }

    /// <summary>
    /// Formats the value with the format string given as parameter, "{0}" by default.
    /// </summary>
    public class StringFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            string.Format(culture, parameter as string ?? "{0}", value);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }

    /// <summary>
    /// A time in ns as a number in the chosen units (TraceManager.Units) at the project Vp.
    /// </summary>
    public class TimeUnitsConverter : IValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double time = System.Convert.ToDouble(value, culture);
            switch (TraceManager.Units)
            {
                case ViewportUnits.Metres:
                    return time * TraceManager.VP_CONST_NSEC_TO_METER * (TraceManager.Vp ?? 1.0);
                case ViewportUnits.Feet:
                    return time * TraceManager.VP_CONST_NSEC_TO_FEET * (TraceManager.Vp ?? 1.0);
            }
            return time;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }

    /// <summary>
    /// A time in ns as text in the chosen units, e.g. "12.30 m", formatted as
    /// TraceUtil.GetEventUnitString does.
    /// </summary>
    public class TimeToUnitsConverter : TimeUnitsConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double units = (double)base.Convert(value, targetType, parameter, culture);
            switch (TraceManager.Units)
            {
                case ViewportUnits.Metres:
                    return $"{units:0.00} {AppResources.m}";
                case ViewportUnits.Feet:
                    return $"{units:0.0} {AppResources.ft}";
            }
            return $"{units:0.0} {AppResources.ns}";
        }
    }

    /// <summary>
    /// Adds the number given as parameter to the value.
    /// </summary>
    public class AdditionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            System.Convert.ToDouble(value, culture) + System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            System.Convert.ToDouble(value, culture) - System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
    }
}
