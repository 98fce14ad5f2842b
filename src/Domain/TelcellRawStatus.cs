namespace Renrelia.Hostpanel.Plugins.Telcell.Domain;

/// <summary>
/// The raw status words this plugin reads back in <c>GatewayPaymentStatus.RawStatus</c>.
///
/// <para>They are never read as proof of anything: <see cref="Paid"/> appears only for an order this
/// plugin holds a confirmation for, and what proves a payment is the ledger — never a word from the
/// gateway, and never this word.</para>
/// </summary>
internal static class TelcellRawStatus
{
    /// <summary>This plugin holds Telcell's confirmation of the payment.</summary>
    public const string Paid = "paid";

    /// <summary>This plugin sent the form and holds no confirmation yet.</summary>
    public const string Registered = "registered";

    /// <summary>This plugin has no record of the order number.</summary>
    public const string Unknown = "unknown";
}
