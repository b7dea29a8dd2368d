/*
 * Turns a value into text, returning strings unchanged and formatting IFormattable values with the
 * invariant culture rather than the current one.
 */
using System.Globalization;

namespace Refit;

internal static class InvariantValueRenderer
{
    internal static string Render(object value, string formatString)
    {
        if (value is string stringValue)
        {
            return stringValue;
        }

        // A blank format becomes null, meaning the default format.
        var normalizedFormatString = string.IsNullOrWhiteSpace(formatString) ? null : formatString;
        return value is IFormattable formattableValue
            ? formattableValue.ToString(normalizedFormatString, CultureInfo.InvariantCulture)
            : value.ToString() ?? string.Empty;
    }
}
