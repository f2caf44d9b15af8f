/*
 * Returns a page's 1-based position in the page collection as an invariant-culture string, e.g.
 * the third page gives "3".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;
using MultiSensorSetupWizard.ViewModels;

namespace MultiSensorSetupWizard.Converters;

public class PageToPageNumberMultiConverter : IMultiValueConverter
{
    public object Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        // A wrong count or wrong types leave the target untouched; a page absent from the list has
        // index -1 and shows "0".
        if (values.Count == 2 && values[0] is PageViewModelBase page && values[1] is ObservableCollection<PageViewModelBase> pages)
        {
            return (pages.IndexOf(page) + 1).ToString(CultureInfo.InvariantCulture);
        }
        return BindingOperations.DoNothing;
    }
}
