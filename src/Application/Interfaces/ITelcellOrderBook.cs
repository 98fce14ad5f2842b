namespace Renrelia.Hostpanel.Plugins.Telcell.Application.Interfaces;

using Renrelia.Hostpanel.Plugins.Telcell.Domain;

/// <summary>
/// One record per order the plugin has sent and Telcell has not yet confirmed.
///
/// <para>The callback repeats only the order number from our form and the status — the amount is never
/// sent back — so <see cref="TelcellCallbackProcessor"/> reads the amount it may report from here, not
/// from the network.</para>
/// </summary>
internal interface ITelcellOrderBook
{
    /// <summary>
    /// Remembers <paramref name="orderNumber"/> against <paramref name="amountMinor"/> until it is
    /// forgotten. Refreshes the record if the order was registered again.
    /// </summary>
    Task RegisterAsync(string orderNumber, long amountMinor, CancellationToken ct);

    /// <summary>The remembered amount, or null when this plugin never registered the order.</summary>
    Task<TelcellOrderRecord?> FindAsync(string orderNumber, CancellationToken ct);

    /// <summary>
    /// Drops the record once Telcell has confirmed the order paid. Dropping an order that was never
    /// registered does nothing.
    /// </summary>
    Task ForgetAsync(string orderNumber, CancellationToken ct);
}
