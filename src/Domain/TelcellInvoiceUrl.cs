/*
 * Returns the Telcell invoice endpoint: the test path when testMode is true, otherwise production.
 */
namespace Renrelia.Hostpanel.Plugins.Telcell.Domain;

internal static class TelcellInvoiceUrl
{
    public const string Production = "https://telcellmoney.am/invoices";
    public const string Test = "https://telcellmoney.am/proto_test2/invoices";

    public static string For(bool testMode) => testMode ? Test : Production;
}
