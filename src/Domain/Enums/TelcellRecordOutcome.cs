namespace Renrelia.Hostpanel.Plugins.Telcell.Domain.Enums;

/// <summary>
/// The outcome of asking the ledger that remembers a paid order.
/// </summary>
public enum TelcellRecordOutcome
{
    /// <summary>The confirmation was stored under the order.</summary>
    Recorded = 1,

    /// <summary>A confirmation for that order is already stored — used for the idempotent answer.</summary>
    AlreadyRecorded = 2,

    /// <summary>The store refused to record the confirmation.</summary>
    Refused = 3
}
