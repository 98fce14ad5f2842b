namespace Renrelia.Hostpanel.Plugins.Telcell.Domain.Enums;

/// <summary>
/// How Telcell's result posting is answered by this plugin.
/// </summary>
public enum TelcellCallbackVerdict
{
    /// <summary>
    /// A body whose word is <c>Paid</c>, for an order this plugin queued, at the amount it queued.
    /// </summary>
    PaymentConfirmed = 1,

    /// <summary>
    /// Everything else: an answer for some other order, a bad signature, a bad amount, a corrupt order
    /// number, or a payment that is not complete. Telcell reads <c>REJECTED</c> as the transaction
    /// being rejected and returns the invoice to awaiting payment.
    /// </summary>
    Rejected = 2
}
