/*
 * Stored shape of a paid order: its order number and the amount recorded in minor units.
 */
namespace Renrelia.Hostpanel.Plugins.Telcell.Domain;

internal sealed record TelcellPaidRecord(string OrderNumber, long AmountMinor);
