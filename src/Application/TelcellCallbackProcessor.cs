/*
 * Checks a Telcell payment callback, given as parsed form fields, and marks the order paid. The
 * steps run in this order: read the required fields, verify the checksum over the raw wire
 * strings, check that the currency is the dram, base64-decode the order number, and parse the sum.
 * It then checks the order against the order book or, if that entry is gone, the paid ledger. The
 * ledger claim has to succeed before the order-book entry is forgotten. Every refusal returns a
 * Reject result with a reason instead of throwing.
 */
using System.Linq;
using Renrelia.Hostpanel.Plugins.Telcell.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Telcell.Domain;
using Renrelia.Hostpanel.Plugins.Telcell.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Telcell.Application;

internal sealed class TelcellCallbackProcessor
{
    /// <summary>
    /// Both the sign and the ISO-code spellings of the dram are accepted, and they are compared
    /// ordinally, so case must match exactly.
    /// </summary>
    private static readonly string[] AcceptedCurrencies = [TelcellFormFields.DramSign, TelcellFormFields.DramIsoCode];

    private readonly ITelcellOrderBook _orders;
    private readonly ITelcellPaidLedger _ledger;
    private readonly string _shopId;
    /// <summary>
    /// This value is used only as the first element of the checksum input.
    /// </summary>
    private readonly string _shopKey;

    /// <summary>
    /// Blank shop credentials throw here, so a checksum is never computed with an empty key or shop
    /// id.
    /// </summary>
    public TelcellCallbackProcessor(ITelcellOrderBook orders, ITelcellPaidLedger ledger, string shopId, string shopKey)
    {
        ArgumentNullException.ThrowIfNull(orders);
        ArgumentNullException.ThrowIfNull(ledger);
        ArgumentException.ThrowIfNullOrWhiteSpace(shopId);
        ArgumentException.ThrowIfNullOrWhiteSpace(shopKey);

        _orders = orders;
        _ledger = ledger;
        _shopId = shopId;
        _shopKey = shopKey;
    }

    public async Task<TelcellCallbackResult> ProcessAsync(
        IReadOnlyDictionary<string, string> form, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(form);

        // Read turns blank values into null, so a field that is present but whitespace-only counts
        // as missing; only Info is optional.
        if (Read(form, TelcellFormFields.Buyer) is not { } buyer
            || Read(form, TelcellFormFields.Currency) is not { } currency
            || Read(form, TelcellFormFields.Sum) is not { } sum
            || Read(form, TelcellFormFields.Description) is not { } description
            || Read(form, TelcellFormFields.ValidDays) is not { } validDays
            || Read(form, TelcellFormFields.IssuerId) is not { } issuerId
            || Read(form, TelcellFormFields.Checksum) is not { } receivedChecksum)
        {
            return TelcellCallbackResult.Reject("callback is missing a required field");
        }
        var info = Read(form, TelcellFormFields.Info);

        // The checksum is computed over the fields exactly as received, before decoding or
        // parsing, so the sender's encoded text must match byte for byte.
        var expected = TelcellChecksum.Compute(_shopKey, _shopId, buyer, currency, sum, description, validDays, issuerId, info);
        if (!TelcellChecksum.Matches(receivedChecksum, expected))
            return TelcellCallbackResult.Reject("callback checksum does not match");

        // Only dram callbacks are accepted: the sum is read as drams below, so a signed
        // callback in any other currency is refused.
        if (!AcceptedCurrencies.Contains(currency, StringComparer.Ordinal))
            return TelcellCallbackResult.Reject("callback currency is not the Armenian dram");

        // The issuer id carries the order number as base64 of UTF-8 text, and everything after
        // this step works on the decoded number.
        if (!TelcellBase64.TryDecode(issuerId, out var orderNumber))
            return TelcellCallbackResult.Reject("callback order number is not valid base64 text");

        // A sum of zero, a negative sum, or text that cannot be read in this currency is refused
        // here.
        if (!TelcellAmount.TryParseMinor(sum, TelcellPaymentGateway.ArmenianDram, out var amountMinor))
            return TelcellCallbackResult.Reject("callback sum is not a valid amount");

        // No registered entry is taken only after ForgetAsync has run, when the paid ledger holds
        // the order and judges the amount. An order this plugin never registered is refused, as is
        // a registered order with a different amount.
        var order = await _orders.FindAsync(orderNumber, ct);
        if (order is null && await _ledger.FindAsync(orderNumber, ct) is null)
            return TelcellCallbackResult.Reject("callback order was not registered by this plugin");
        if (order is not null && order.AmountMinor != amountMinor)
            return TelcellCallbackResult.Reject("callback sum differs from the order");

        // The ledger is written before the order is forgotten. If ForgetAsync ran first and this
        // step then failed, a retried callback would find neither entry and be refused.
        var outcome = await _ledger.RecordPaidAsync(orderNumber, amountMinor, ct);
        // Refused means a paid entry already exists with a different amount, or could not be read
        // back.
        if (outcome == TelcellRecordOutcome.Refused)
            return TelcellCallbackResult.Reject("callback does not match the payment already recorded");

        await _orders.ForgetAsync(orderNumber, ct);

        // A repeated callback for the same paid amount is still accepted, but it carries a null
        // order number, so only the first Recorded outcome reports the order.
        return TelcellCallbackResult.Accept(TelcellCallbackVerdict.PaymentConfirmed,
            outcome == TelcellRecordOutcome.Recorded ? orderNumber : null);
    }

    /// <summary>
    /// Returns null both for an absent key and for an empty or whitespace value.
    /// </summary>
    private static string? Read(IReadOnlyDictionary<string, string> form, string name) =>
        form.TryGetValue(name, out var value) && !string.IsNullOrWhiteSpace(value) ? value : null;
}
