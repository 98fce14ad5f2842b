/*
 * Builds the callback checksum as an MD5 digest of the fields joined with '+', and encodes it as
 * uppercase hex for the wire. Matches compares a received hex string against that digest in
 * constant time.
 */
using System.Security.Cryptography;
using System.Text;

namespace Renrelia.Hostpanel.Plugins.Telcell.Domain;

internal static class TelcellChecksum
{
    private const int DigestLength = 16;
    private const char Separator = '+';

    public static byte[] Compute(
        string shopKey, string shopId, string buyer, string currency,
        string sum, string description, string validDays, string issuerId, string? info)
    {
        var parts = new List<string> { shopKey, shopId, buyer, currency, sum, description, validDays, issuerId };
        // When info is empty it is left out entirely rather than adding a trailing '+'. For
        // example, with no info the signature ends in "...+validDays+issuerId".
        if (!string.IsNullOrEmpty(info))
            parts.Add(info);

        var signature = string.Join(Separator, parts);
        return MD5.HashData(Encoding.UTF8.GetBytes(signature));
    }

    /// <summary>Wire form of a digest: uppercase hex characters.</summary>
    public static string ToWire(byte[] digest)
    {
        ArgumentNullException.ThrowIfNull(digest);
        return Convert.ToHexString(digest);
    }

    public static bool Matches(string? received, byte[] expected)
    {
        ArgumentNullException.ThrowIfNull(expected);
        // An MD5 digest is 16 bytes, so only a 32-character hex string can match; any other length
        // is refused before decoding.
        if (received is null || received.Length != DigestLength * 2)
            return false;

        byte[] candidate;
        try
        {
            candidate = Convert.FromHexString(received);
        }
        catch (FormatException)
        {
            // Non-hex characters make the comparison fail rather than throw.
            return false;
        }
        // The comparison takes the same time whichever byte differs.
        return CryptographicOperations.FixedTimeEquals(candidate, expected);
    }
}
