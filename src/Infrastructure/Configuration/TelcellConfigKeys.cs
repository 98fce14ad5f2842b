namespace Renrelia.Hostpanel.Plugins.Telcell.Infrastructure.Configuration;

/// <summary>
/// The plugin's configuration keys, named once so the binding manifest and every read cannot drift
/// apart.
/// </summary>
internal static class TelcellConfigKeys
{
    /// <summary>The shop id issued by Telcell.</summary>
    public const string ShopId = "SHOP_ID";

    /// <summary>
    /// The shop key issued by Telcell — the shared secret behind the <c>PostInvoice</c> security code
    /// and the result checksum. Sent to no one.
    /// </summary>
    public const string ShopKey = "SHOP_KEY";

    /// <summary>The access period Telcell's <c>offer</c> term sets on the paid invoice, in days.</summary>
    public const string ValidDays = "VALID_DAYS";

    /// <summary>The interface language name Telcell shows the customer.</summary>
    public const string Language = "LANGUAGE";

    /// <summary>Whether the form is sent to Telcell's demo gateway.</summary>
    public const string TestMode = "TEST_MODE";
}
