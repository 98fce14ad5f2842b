/*
 * Converts amounts between positive minor units and the decimal wire text through PluginMoney.
 * Parsing reports failure instead of throwing.
 */
using Hostpanel.Sdk.Plugins.Payment;

namespace Renrelia.Hostpanel.Plugins.Telcell.Domain;

internal static class TelcellAmount
{
    public static string ToWire(long amountMinor, string currency)
    {
        // Zero and negative amounts throw rather than being written out.
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(amountMinor);
        return PluginMoney.ToDecimalText(amountMinor, currency);
    }

    public static bool TryParseMinor(string? wire, string currency, out long amountMinor)
    {
        amountMinor = 0;
        if (string.IsNullOrEmpty(wire))
            return false;

        try
        {
            var parsed = PluginMoney.ToMinorUnits(wire, currency);
            // A value that parses but is zero or negative is refused just like malformed text.
            if (parsed <= 0)
                return false;

            amountMinor = parsed;
            return true;
        }
        catch (Exception ex) when (ex is FormatException or OverflowException)
        {
            // Only format and overflow errors are absorbed; any other exception still propagates.
            return false;
        }
    }
}
