/*
 * Value converters for XAML bindings that turn a bound value into a color, a layout option, a bool
 * or label text. Each Convert counts only a boxed true as the true case, so null, false and values
 * of any other type all take the other branch. Every ConvertBack throws NotImplementedException,
 * so these converters suit one-way bindings only; a binding that pushes a value back to its source
 * would throw.
 */
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace MelveNex.AdminApp.Helpers;

/// <summary>
/// Maps true to the first fixed color and everything else to the second. The colors are hard-coded
/// here, unlike BoolToBackgroundColorConverter, whose colors can be set.
/// </summary>
public class BoolToColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is bool b && b)
            return Color.FromArgb("#27ae60");
        return Color.FromArgb("#666666");
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotImplementedException();
}

/// <summary>
/// Places an element at the end of its container for true and at the start otherwise, including for
/// null or non-bool values.
/// </summary>
public class BoolToHorizontalOptionsConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is bool b && b)
            return LayoutOptions.End;
        return LayoutOptions.Start;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotImplementedException();
}

public class BoolToBackgroundColorConverter : IValueConverter
{
    /// <summary>
    /// TrueColor and FalseColor can be set as properties where the converter is declared. If they
    /// are not set, true gives purple and everything else gives gray.
    /// </summary>
    public Color TrueColor { get; set; } = Colors.Purple;
    public Color FalseColor { get; set; } = Colors.Gray;
    
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is bool b && b)
            return TrueColor;
        return FalseColor;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotImplementedException();
}

/// <summary>
/// True gives false and anything else true. One-way only.
/// </summary>
public class InvertBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => !(value is bool b && b);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotImplementedException();
}

/// <summary>
/// Non-empty text gives true; null or empty text gives false. One-way only.
/// </summary>
public class StringToBoolConverter : IValueConverter
{
    /// <summary>
    /// A value that isn't a string, such as a number, also gives false, because the as cast yields
    /// null.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => !string.IsNullOrEmpty(value as string);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotImplementedException();
}

/// <summary>
/// True gives "Logging in...", anything else "Login". One-way only.
/// </summary>
public class BoolToLoginTextConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is bool b && b ? "Logging in..." : "Login";

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotImplementedException();
}
