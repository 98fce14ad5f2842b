namespace Renrelia.Hostpanel.Plugins.Telcell.Application.Interfaces;

using Renrelia.Hostpanel.Plugins.Telcell.Domain;
using Renrelia.Hostpanel.Plugins.Telcell.Domain.Enums;

/// <summary>
/// The orders this plugin has seen Telcell confirm paid.
///
/// <para>This is the record that must outlive whatever the host and the shop around it do with their
/// copies: an order's own copy of a plugin datum can be cleared on rebinding or migration, so a
/// redelivered confirmation could not otherwise be told apart from a first one.</para>
/// </summary>
internal interface ITelcellPaidLedger
{
    /// <summary>The confirmation this plugin acted on, or null when it has never acted on a paid body for the order.</summary>
    Task<TelcellPaidRecord?> FindAsync(string orderNumber, CancellationToken ct);

    /// <summary>
    /// Records the confirmation for the order, or reports that this plugin already held one for it.
    /// </summary>
    Task<TelcellRecordOutcome> RecordPaidAsync(string orderNumber, long amountMinor, CancellationToken ct);
}
