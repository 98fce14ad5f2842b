/*
 * Parses a URL-encoded form body into a name-to-value map with ordinal, case-sensitive names.
 */
using System.Text;

namespace Renrelia.Hostpanel.Plugins.Telcell.Domain;

internal static class TelcellFormBody
{
    public static IReadOnlyDictionary<string, string> Parse(ReadOnlySpan<byte> body)
    {
        var form = new Dictionary<string, string>(StringComparer.Ordinal);
        var text = Encoding.UTF8.GetString(body);

        foreach (var pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var separator = pair.IndexOf('=');
            // '+' is turned into a space before unescaping, so a literal plus survives only when
            // it is sent as %2B.
            var name = Decode(separator < 0 ? pair : pair[..separator]);
            // A pair with no '=' gets an empty value.
            var value = separator < 0 ? string.Empty : Decode(pair[(separator + 1)..]);

            // Pairs with empty names are dropped, and TryAdd keeps the first value when a name is
            // repeated.
            if (name.Length > 0)
                form.TryAdd(name, value);
        }
        return form;
    }

    private static string Decode(string token) =>
        Uri.UnescapeDataString(token.Replace('+', ' '));
}
