namespace Renrelia.Hostpanel.Plugins.Telcell.Domain;

/// <summary>
/// The form field names and literal values Telcell's payment service uses.
/// </summary>
internal static class TelcellFormFields
{
    // -- Request fields (shop -> Telcell).

    /// <summary>The shop id issued by Telcell.</summary>
    public const string Issuer = "issuer";

    /// <summary>The fixed value <c>PostInvoice</c>.</summary>
    public const string Action = "action";

    /// <summary>The currency, sent as the dram sign.</summary>
    public const string Currency = "currency";

    /// <summary>The amount.</summary>
    public const string Price = "price";

    /// <summary>The product description, base64-encoded.</summary>
    public const string Product = "product";

    /// <summary>The shop's own order number, base64-encoded.</summary>
    public const string IssuerId = "issuer_id";

    /// <summary>The <c>offer</c> term validity in days.</summary>
    public const string ValidDays = "valid_days";

    /// <summary>The interface language.</summary>
    public const string Language = "lang";

    /// <summary>The <c>PostInvoice</c> security code.</summary>
    public const string SecurityCode = "security_code";

    // -- Result callback fields (Telcell -> shop).

    /// <summary>The buyer field.</summary>
    public const string Buyer = "buyer";

    /// <summary>The paid amount.</summary>
    public const string Sum = "sum";

    /// <summary>The payment status: only <c>Paid</c> confirms.</summary>
    public const string Description = "description";

    /// <summary>The result checksum.</summary>
    public const string Checksum = "checksum";

    /// <summary>The info field.</summary>
    public const string Info = "info";

    // -- Literal protocol values.

    /// <summary>The action of the payment request.</summary>
    public const string PostInvoiceAction = "PostInvoice";

    /// <summary>The dram sign, the value of the <c>currency</c> field.</summary>
    public const string DramSign = "֏";

    /// <summary>The letter code of the dram.</summary>
    public const string DramIsoCode = "AMD";

    /// <summary>The body Telcell requires when the transaction was confirmed.</summary>
    public const string AcceptBody = "OK";

    /// <summary>The body Telcell reads as the transaction being rejected.</summary>
    public const string RejectBody = "REJECTED";
}
