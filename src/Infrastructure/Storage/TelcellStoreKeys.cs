/*
 * Builds store keys from a prefix plus the uppercase hex SHA-256 of the UTF-8 order number. Every
 * key therefore has 64 hex characters after its prefix, whatever characters the order number
 * holds, and order and paid entries never share a key.
 */
using System.Security.Cryptography;
using System.Text;

namespace Renrelia.Hostpanel.Plugins.Telcell.Infrastructure.Storage;

internal static class TelcellStoreKeys
{
    private const string OrderPrefix = "telcell:order:";
    private const string PaidPrefix = "telcell:paid:";

    public static string Order(string orderNumber) => OrderPrefix + Digest(orderNumber);

    public static string Paid(string orderNumber) => PaidPrefix + Digest(orderNumber);

    private static string Digest(string orderNumber) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(orderNumber)));
}
