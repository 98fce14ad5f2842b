/*
 * Computes the security code as the lowercase hex MD5 of the fields concatenated with no
 * separator, in parameter order. This differs from the callback checksum, which uses '+'
 * separators and uppercase hex.
 */
using System.Security.Cryptography;
using System.Text;

namespace Renrelia.Hostpanel.Plugins.Telcell.Domain;

internal static class TelcellSecurityCode
{
    public static string Compute(
        string shopKey, string shopId, string currency, string price, string productBase64,
        string issuerIdBase64, string validDays)
    {
        var concatenated = shopKey + shopId + currency + price + productBase64 + issuerIdBase64 + validDays;
        var hash = MD5.HashData(Encoding.UTF8.GetBytes(concatenated));
        return Convert.ToHexString(hash).ToLowerInvariant();
    }
}
