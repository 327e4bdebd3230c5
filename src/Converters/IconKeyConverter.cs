/*
 * Turns an icon key such as "IconCpu" into the application's geometry resource of that key, for
 * PathIcon.Data; an unknown key gives no geometry.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;

namespace BrileBex.Converters;

public sealed class IconKeyConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is string key && Application.Current?.TryFindResource(key, out var geometry) == true ? geometry : null;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
