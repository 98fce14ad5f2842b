/*
 * Keeps pending orders in the plugin store, under keys derived from the hashed order number and as
 * JSON records. Registering sets an expiry only when the store supports it. Lookups return null
 * for absent or unreadable entries, and forgetting removes the entry.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Hostpanel.Sdk.Plugins.Store;
using Renrelia.Hostpanel.Plugins.Telcell.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Telcell.Domain;

namespace Renrelia.Hostpanel.Plugins.Telcell.Infrastructure.Storage;

internal sealed class TelcellOrderBook : ITelcellOrderBook
{
    /// <summary>
    /// The retention is the longest time-to-live the store allows.
    /// </summary>
    public static readonly TimeSpan Retention = PluginStoreLimits.MaxTimeToLive;

    private readonly IPluginStore _store;

    public TelcellOrderBook(IPluginStore store)
    {
        ArgumentNullException.ThrowIfNull(store);
        _store = store;
    }

    public async Task RegisterAsync(string orderNumber, long amountMinor, CancellationToken ct)
    {
        var key = TelcellStoreKeys.Order(orderNumber);
        var value = TelcellStoreCodec.Write(new TelcellOrderRecord(orderNumber, amountMinor));

        // Only the advanced store accepts a time-to-live. On a plain store the entry stays until
        // ForgetAsync removes it.
        if (_store is IPluginStoreAdvanced advanced)
        {
            await advanced.SetAsync(key, value, Retention, ct);
            return;
        }
        await _store.SetAsync(key, value, ct);
    }

    public async Task<TelcellOrderRecord?> FindAsync(string orderNumber, CancellationToken ct)
    {
        var stored = await _store.GetAsync(TelcellStoreKeys.Order(orderNumber), ct);
        // A corrupt stored value reads as null, so the callback processor treats it like an
        // unregistered order.
        return stored is null ? null : TelcellStoreCodec.Read<TelcellOrderRecord>(stored);
    }

    public async Task ForgetAsync(string orderNumber, CancellationToken ct) =>
        await _store.RemoveAsync(TelcellStoreKeys.Order(orderNumber), ct);
}
