using System;
using System.Globalization;
using System.Windows.Data;

namespace RPA.ManagedBA
{
    /// <summary>
    /// Turns the number of robots into the CPU cores (parameter "Cores") or the RAM in GB (any
    /// other parameter) recommended for them.
    /// </summary>
    public class RecommendedResourcesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int botNumber = (int)value;
            return "Cores".Equals(parameter) ? AppUtility.GetRecommendedCPUCores(botNumber) : AppUtility.GetRecommendedRAMinGB(botNumber);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
