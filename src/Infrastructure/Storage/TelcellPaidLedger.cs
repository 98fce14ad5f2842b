/*
 * Records each paid order once in the plugin store. RecordPaidAsync first tries to claim the paid
 * key. If the key is already taken, it re-reads the existing record to tell an identical repeat
 * from a conflicting one. Claims use the store's set-if-absent when available, and otherwise a
 * process-wide lock around a get-then-set.
 */
using System.Threading;
using System.Threading.Tasks;
using Hostpanel.Sdk.Plugins.Store;
using Renrelia.Hostpanel.Plugins.Telcell.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Telcell.Domain;
using Renrelia.Hostpanel.Plugins.Telcell.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Telcell.Infrastructure.Storage;

internal sealed class TelcellPaidLedger : ITelcellPaidLedger
{
    /// <summary>
    /// The lock is static, so every ledger instance in the process shares it. It cannot coordinate
    /// claims across separate processes.
    /// </summary>
    private static readonly SemaphoreSlim PlainClaimLock = new(1, 1);

    private readonly IPluginStore _store;

    public TelcellPaidLedger(IPluginStore store)
    {
        ArgumentNullException.ThrowIfNull(store);
        _store = store;
    }

    public async Task<TelcellPaidRecord?> FindAsync(string orderNumber, CancellationToken ct)
    {
        var stored = await _store.GetAsync(TelcellStoreKeys.Paid(orderNumber), ct);
        return stored is null ? null : TelcellStoreCodec.Read<TelcellPaidRecord>(stored);
    }

    public async Task<TelcellRecordOutcome> RecordPaidAsync(
        string orderNumber, long amountMinor, CancellationToken ct)
    {
        var key = TelcellStoreKeys.Paid(orderNumber);
        var value = TelcellStoreCodec.Write(new TelcellPaidRecord(orderNumber, amountMinor));

        if (await TryClaimAsync(key, value, ct))
            return TelcellRecordOutcome.Recorded;

        // For example, if 5000 is already recorded, a callback for 5000 gives AlreadyRecorded and
        // one for 4000 gives Refused. An existing entry that cannot be read also gives Refused.
        var recorded = await FindAsync(orderNumber, ct);
        return recorded is not null && recorded.AmountMinor == amountMinor
            ? TelcellRecordOutcome.AlreadyRecorded
            : TelcellRecordOutcome.Refused;
    }

    private async Task<bool> TryClaimAsync(string key, string value, CancellationToken ct)
    {
        if (_store is IPluginStoreAdvanced advanced)
            return await advanced.SetIfAbsentAsync(key, value, null, ct);

        // A plain store has no set-if-absent, so the check and the set run one claim at a time.
        await PlainClaimLock.WaitAsync(ct);
        // WaitAsync sits outside the try, so a cancelled wait never releases a lock it did not
        // take.
        try
        {
            if (await _store.GetAsync(key, ct) is not null)
                return false;
            await _store.SetAsync(key, value, ct);
            return true;
        }
        finally
        {
            // Releasing in finally keeps a failed get or set from leaving the lock held.
            PlainClaimLock.Release();
        }
    }
}
