/*
 * Outcome of handling a callback. Accept pairs the given verdict with the accept body and an
 * optional order number. Reject always uses the Rejected verdict, the reject body and a reason.
 */
using Renrelia.Hostpanel.Plugins.Telcell.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Telcell.Domain;

public sealed record TelcellCallbackResult(
    TelcellCallbackVerdict Verdict,
    string ResponseBody,
    string? Reason = null,
    string? OrderNumber = null)
{
    internal static TelcellCallbackResult Accept(TelcellCallbackVerdict verdict, string? orderNumber = null) =>
        new(verdict, TelcellFormFields.AcceptBody, OrderNumber: orderNumber);

    internal static TelcellCallbackResult Reject(string reason) =>
        new(TelcellCallbackVerdict.Rejected, TelcellFormFields.RejectBody, Reason: reason);
}
