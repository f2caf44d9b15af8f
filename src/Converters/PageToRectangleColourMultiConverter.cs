/*
 * Colours a page marker by progress: pages before the current page in the collection get the fixed
 * colour brush, while the current page, later pages and malformed input get gray.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;
using MultiSensorSetupWizard.ViewModels;

namespace MultiSensorSetupWizard.Converters;

public class PageToRectangleColourMultiConverter : IMultiValueConverter
{
    /// <summary>
    /// Parsed once from the hex string and shared by every conversion.
    /// </summary>
    private static readonly object s_green = new BrushConverter().ConvertFrom("#40B357");

    public object Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        if (values.Count == 3 && values[0] is PageViewModelBase page && values[1] is PageViewModelBase currentPage && values[2] is ObservableCollection<PageViewModelBase> pages)
        {
            if (pages.IndexOf(page) < pages.IndexOf(currentPage))
            {
                return s_green;
            }
        }

        return Brushes.Gray;
    }
}
