using System;
using System.Globalization;
using System.Windows.Data;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Intel.Deployment.Bootstrapper.Views
{
    /// <summary>
    /// Shows a feature's requested state as a check box: checked for a feature to be present,
    /// unchecked for one to be absent.
    /// </summary>
    public class FeatureStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var state = (FeatureState)value;
            return state == FeatureState.Local || state == FeatureState.Source || state == FeatureState.Advertised;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? FeatureState.Local : FeatureState.Absent;
        }
    }
}
