/*
 * Serializes store records to JSON and reads them back. Malformed JSON yields null instead of an
 * exception.
 */
using System.Text.Json;

namespace Renrelia.Hostpanel.Plugins.Telcell.Infrastructure.Storage;

internal static class TelcellStoreCodec
{
    public static string Write<T>(T record) where T : class =>
        JsonSerializer.Serialize(record);

    public static T? Read<T>(string stored) where T : class
    {
        try
        {
            return JsonSerializer.Deserialize<T>(stored);
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
