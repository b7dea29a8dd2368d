using System.Text;

namespace Refit;

internal static class SeparatedCaseFormatter
{
    /// <summary>
    /// Lower-cases a PascalCase or camelCase key and puts the separator at each word boundary.
    /// </summary>
    internal static string Format(string key, char separator)
    {
        var builder = new StringBuilder(key.Length + 4);
        for (var i = 0; i < key.Length; i++)
        {
            var current = key[i];
            // A capital starts a word after a lower-case letter or digit, and so does the last
            // capital of a run that a lower-case letter follows, so "HTTPStatus" splits before S.
            if (i > 0 && char.IsUpper(current) &&
                (!char.IsUpper(key[i - 1]) || (i + 1 < key.Length && char.IsLower(key[i + 1]))))
            {
                builder.Append(separator);
            }

            builder.Append(char.ToLowerInvariant(current));
        }

        return builder.ToString();
    }
}
