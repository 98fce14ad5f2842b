/*
 * Stored shape of a pending order: its order number and amount in minor units.
 */
namespace Renrelia.Hostpanel.Plugins.Telcell.Domain;

internal sealed record TelcellOrderRecord(string OrderNumber, long AmountMinor);
