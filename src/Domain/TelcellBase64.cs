using System.Text;

namespace Renrelia.Hostpanel.Plugins.Telcell.Domain;

internal static class TelcellBase64
{
    public static string Encode(string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
    }

    public static bool TryDecode(string? value, out string text)
    {
        text = string.Empty;
        if (string.IsNullOrWhiteSpace(value))
            return false;

        // Decoded base64 is always shorter than its text, so a buffer of the input length always
        // fits.
        Span<byte> raw = new byte[value.Length];
        if (!Convert.TryFromBase64String(value, raw, out var written))
            return false;

        try
        {
            // A throw-on-invalid decoder: the default replacement fallback would silently decode
            // non-UTF-8 bytes, and the order number would then no longer match the original.
            text = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true)
                .GetString(raw[..written]);
        }
        catch (DecoderFallbackException)
        {
            text = string.Empty;
            return false;
        }
        // Whitespace-only text is refused along with empty text, so a blank order number never
        // comes back as valid.
        if (string.IsNullOrWhiteSpace(text))
        {
            text = string.Empty;
            return false;
        }
        return true;
    }
}
