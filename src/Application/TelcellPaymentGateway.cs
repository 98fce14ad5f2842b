using System.Globalization;
using System.Text;
using Hostpanel.Sdk.Base;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Host;
using Hostpanel.Sdk.Plugins.Store;
using Hostpanel.Sdk.Plugins.Payment;
using Renrelia.Hostpanel.Plugins.Telcell.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Telcell.Domain;
using Renrelia.Hostpanel.Plugins.Telcell.Domain.Enums;
using Renrelia.Hostpanel.Plugins.Telcell.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.Telcell.Infrastructure.Storage;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.Telcell.Application;

/// <summary>
/// Telcell Wallet — a direct one-time charge reached by a form post. The plugin builds the signed
/// payment form; the POST comes back to us, and a valid, paid answer is the only thing that lets the
/// host move a document to paid.
///
/// <para>Telcell does not hold the amount at registration and the callback repeats the status, so the
/// amount and the status are decided here: the amount from our own form by <i>comparing</i>, the
/// status inside <see cref="TelcellCallbackProcessor"/> by refusing anything missing.</para>
/// </summary>
public sealed class TelcellPaymentGateway : PaymentGatewayBase, IPaymentPlugin, IPluginEndpoints
{
    /// <summary>The plugin id.</summary>
    public const string PluginId = "telcell";

    /// <summary>The only currency Telcell takes. The digits are the numeric code of the <c>AMD</c> dram.</summary>
    public const string ArmenianDram = "051";

    /// <summary>The <c>offer</c> term validity when the admin left it out: one day.</summary>
    public const int DefaultValidDays = 1;

    /// <summary>The shortest <c>offer</c> term validity Telcell accepts, in days.</summary>
    public const int MinValidDays = 1;

    /// <summary>The longest <c>offer</c> term validity Telcell accepts, in days.</summary>
    public const int MaxValidDays = 30;

    /// <summary>
    /// Telcell's limit on the order number. The order number is also the base64 <c>issuer_id</c>, so
    /// one always names the other — which is why the limit is checked on the order number itself.
    /// </summary>
    private const int MaxOrderNumberLength = 64;

    /// <summary>Telcell's limit on the description.</summary>
    private const int MaxDescriptionLength = 255;

    private readonly ILogger<TelcellPaymentGateway> _logger;
    private readonly ITelcellOrderBook _orders;
    private readonly ITelcellPaidLedger _ledger;

    /// <summary>Reads the plugin's settings and keeps its state.</summary>
    /// <param name="configuration">The plugin's effective settings.</param>
    /// <param name="logger">Host-provided logger.</param>
    /// <param name="store">The plugin's store, for the registered-order and the paid ledgers.</param>
    public TelcellPaymentGateway(IConfiguration configuration, ILogger<TelcellPaymentGateway> logger,
        IPluginStore store) : base(PluginId, configuration, logger)
    {
        ArgumentNullException.ThrowIfNull(store);

        _logger = logger;
        _orders = new TelcellOrderBook(store);
        _ledger = new TelcellPaidLedger(store);
    }

    /// <summary>
    /// Telcell Wallet takes Armenian drams.
    /// </summary>
    public string CurrencyCode => ArmenianDram;

    /// <summary>
    /// Builds the signed payment form, then records what was sent.
    ///
    /// <para>A thrown exception returns the invoice to awaiting payment, so a request that is ready to
    /// send is handed back as a <see cref="PaymentSession"/> rather than fetched.</para>
    /// </summary>
    /// <param name="instruction">The payment to start.</param>
    /// <param name="ct">Request cancellation.</param>
    public async Task<PaymentSession> CreatePaymentAsync(PaymentInstruction instruction, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(instruction);

        // The form is built before either store is touched, so a missing setting, a bad validity
        // period or an overlong order number throws before anything is recorded for the order.
        var form = BuildFormPost(instruction);

        // Paid is settled once. A second payment under the same order number would be a second charge
        // on the customer's card, and this answer — unlike a fetched authorize body — is ours to refuse
        // before it is ever shown.
        if (await _ledger.FindAsync(instruction.OrderNumber, ct) is not null)
            throw new InvalidOperationException(
                $"Telcell order '{instruction.OrderNumber}' is already paid.");

        // Registering comes after the paid check, so an already-paid order keeps no fresh record.
        // Registering the same order again replaces the amount, and the callback is then held to
        // the latest amount sent.
        await _orders.RegisterAsync(instruction.OrderNumber, instruction.AmountMinor, ct);

        // The form's action is the demo or live invoice address chosen when the form was built.
        return new PaymentSession(instruction.OrderNumber, form.Action, form);
    }

    /// <summary>
    /// Telcell's signed payment form for <paramref name="instruction"/>. Exposed so the wire arithmetic
    /// can be exercised without anything running.
    /// </summary>
    /// <param name="instruction">The payment to start.</param>
    internal PaymentFormPost BuildFormPost(PaymentInstruction instruction)
    {
        ArgumentNullException.ThrowIfNull(instruction);
        ArgumentException.ThrowIfNullOrWhiteSpace(instruction.OrderNumber);

        // The limit applies to the order number as given, before it is base64-encoded into
        // issuer_id.
        if (instruction.OrderNumber.Length > MaxOrderNumberLength)
            throw new ArgumentException(
                $"The order number is longer than {MaxOrderNumberLength} characters.", nameof(instruction));

        var shopId = Require(TelcellConfigKeys.ShopId);
        var shopKey = Require(TelcellConfigKeys.ShopKey);

        // Each read throws on a malformed value; the owner gets the error on save and at every payment
        // start, never more than once per binding.
        var validDays = ReadValidDays().ToString(CultureInfo.InvariantCulture);
        // The customer's own language wins, then the admin's configured name, then Armenian when
        // neither maps to a Telcell value.
        var language = TelcellLanguageCodes.FromIso(instruction.Language)
                       ?? TelcellLanguageCodes.FromWire(GetConfig(TelcellConfigKeys.Language))
                       ?? TelcellLanguage.Armenian;
        var price = TelcellAmount.ToWire(instruction.AmountMinor, ArmenianDram);
        var product = TelcellBase64.Encode(CleanDescription(instruction.Description, instruction.OrderNumber));
        var issuerId = TelcellBase64.Encode(instruction.OrderNumber);
        // The code is computed from exactly the values placed in the form below. Changing any of
        // those fields after this line would send a form whose code no longer matches it.
        var code = TelcellSecurityCode.Compute(shopKey, shopId, TelcellFormFields.DramSign, price, product, issuerId, validDays);

        var fields = new List<KeyValuePair<string, string>>
        {
            new(TelcellFormFields.Issuer, shopId),
            new(TelcellFormFields.Action, TelcellFormFields.PostInvoiceAction),
            new(TelcellFormFields.Currency, TelcellFormFields.DramSign),
            new(TelcellFormFields.Price, price),
            new(TelcellFormFields.Product, product),
            new(TelcellFormFields.IssuerId, issuerId),
            new(TelcellFormFields.ValidDays, validDays),
            new(TelcellFormFields.Language, TelcellLanguageCodes.ToWire(language)),
            new(TelcellFormFields.SecurityCode, code)
        };

        // Test mode is read on every form, so a changed setting applies to the next payment
        // started.
        return new PaymentFormPost(TelcellInvoiceUrl.For(ReadTestMode()), fields);
    }

    /// <summary>
    /// Telcell's result callback. The payment is confirmed only by a body whose word is Paid and whose
    /// order number was queued and whose amount is exact; every other body says REJECTED and returns
    /// the invoice to awaiting payment.
    /// </summary>
    /// <param name="call">The request Telcell sent.</param>
    /// <param name="ct">Request cancellation.</param>
    public async Task<PluginReply> HandleAsync(PluginCall call, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(call);

        // Telcell owns no browser front. Any other mount reached this method, so refuse it whatever the
        // method or path was.
        if (call.Area != PluginArea.Callback)
            return PluginReply.Problem(403, "telcell_callback_only");

        var form = TelcellFormBody.Parse(call.Body.Span);
        var result = await HandleCallbackAsync(form, ct);

        // A confirmation this handler refused to act on (a paid body for an order that is not ours, a
        // corrupt paid row) must not read as our order until the host looks at the order again — on
        // every attempt, because Telcell may give up and stop retrying.
        if (result.OrderNumber is not null)
            await RequestOrderReadAsync(call.Host, result.OrderNumber, ct);

        // The status is 200 whatever the verdict. Telcell reads the outcome from the body text, OK
        // or REJECTED, not from the status.
        return PluginReply.Raw(200,
            Encoding.UTF8.GetBytes(result.ResponseBody), "text/plain; charset=utf-8");
    }

    /// <summary>
    /// Asks the host to read this plugin's order into the client area again when the host offers
    /// that. This message carries no signature, so the ask is no more than that.
    /// </summary>
    private async Task RequestOrderReadAsync(IPluginHostApi host, string orderNumber, CancellationToken ct)
    {
        // A host without the payment API is simply not asked, and the recorded outcome stands.
        if (host is not IPluginHostPaymentApi payments)
            return;

        try
        {
            await payments.RequestOrderReadAsync(orderNumber, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The payment outcome was recorded before this; a host that cannot be asked now is
            // asked again when Telcell repeats the confirmation.
            _logger.LogWarning(
                "Telcell order {OrderNumber} is recorded, but the host could not be asked to read it: {Error}.",
                orderNumber, ex.GetType().Name);
        }
    }

    /// <summary>Telcell's confirmation, decided from its form. <see cref="HandleAsync"/> calls this.</summary>
    /// <param name="form">The decoded form, by field name.</param>
    /// <param name="ct">Request cancellation.</param>
    internal async Task<TelcellCallbackResult> HandleCallbackAsync(
        IReadOnlyDictionary<string, string> form, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(form);

        // Both settings are required to send a request at all, so a callback cannot name a configuration
        // this plugin could not have sent on its own.
        var shopId = GetConfig(TelcellConfigKeys.ShopId);
        var shopKey = GetConfig(TelcellConfigKeys.ShopKey);

        if (string.IsNullOrWhiteSpace(shopId) || string.IsNullOrWhiteSpace(shopKey))
        {
            _logger.LogError(
                "Telcell callback refused: {Id} and {Key} settings are not both configured.",
                TelcellConfigKeys.ShopId, TelcellConfigKeys.ShopKey);

            return TelcellCallbackResult.Reject("plugin is not configured");
        }

        // A processor is built per callback from the current settings, so a changed shop key
        // applies to the next confirmation.
        var processor = new TelcellCallbackProcessor(_orders, _ledger, shopId, shopKey);
        var result = await processor.ProcessAsync(form, ct);

        if (result.Verdict is TelcellCallbackVerdict.Rejected)
            _logger.LogWarning("Telcell callback refused: {Reason}.", result.Reason);

        return result;
    }

    /// <summary>The status of an order, from the paid ledger and the registered orders.</summary>
    /// <param name="gatewayOrderId">The order number Telcell names back.</param>
    /// <param name="ct">Request cancellation.</param>
    public async Task<GatewayPaymentStatus> GetStatusAsync(string gatewayOrderId, CancellationToken ct)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(gatewayOrderId);

        // The ledger is read first because a confirmed order is forgotten from the order book. A
        // paid order may have no registered record at all.
        var paid = await _ledger.FindAsync(gatewayOrderId, ct);

        if (paid is not null)
            return new GatewayPaymentStatus(GatewayPaymentState.Paid, null,
                TelcellRawStatus.Paid, paid.AmountMinor, ArmenianDram);

        // A form that was never sent has never been paid; one that was is no longer this plugin's to
        // claim until the ledger has the confirmation.
        var registered = await _orders.FindAsync(gatewayOrderId, ct);

        // Registered and unknown are both pending, and no amount is reported for either, since
        // only the ledger holds a confirmed amount.
        return new GatewayPaymentStatus(GatewayPaymentState.Pending, null,
            registered is not null ? TelcellRawStatus.Registered : TelcellRawStatus.Unknown);
    }

    /// <summary>
    /// Telcell Wallet has no refund path in its payment service, so the host is refused with the
    /// reason.
    /// </summary>
    /// <param name="instruction">Whose payment, and how much and why.</param>
    /// <param name="ct">Request cancellation.</param>
    public Task<string> RefundAsync(RefundInstruction instruction, CancellationToken ct)
    {
        // A null instruction still fails as a null argument rather than as an unsupported refund.
        ArgumentNullException.ThrowIfNull(instruction);

        throw new NotSupportedException(
            "The Telcell Wallet plugin does not support refunds. Refund the payer through the Telcell " +
            "merchant cabinet or Telcell support.");
    }

    /// <summary>
    /// One of this plugin's two required keys, or the named error.
    ///
    /// <para>The value is never written into the message: a shop key is the operator's own secret, and
    /// an error body is the one string this plugin must not build out of one.</para>
    /// </summary>
    private string Require(string key)
    {
        var value = GetConfig(key);

        if (string.IsNullOrWhiteSpace(value))
            throw new InvalidOperationException($"Telcell: '{key}' setting is required.");

        return value;
    }

    /// <summary>
    /// Reads the validity period. A missing one is the one-day default; a present one must be a whole
    /// number from one to thirty days, and anything else is refused with the named error — never
    /// defaulted, since a blank or mistyped value would otherwise read as the option the admin did not
    /// ask for.
    /// </summary>
    private int ReadValidDays()
    {
        // Trimming makes a whitespace-only value count as missing, so it takes the one-day
        // default.
        var text = GetConfig(TelcellConfigKeys.ValidDays)?.Trim();

        if (string.IsNullOrEmpty(text))
            return DefaultValidDays;

        // NumberStyles.None refuses signs, separators and decimals, so "+5", "1,000" and "5.0"
        // fail. "07" parses as 7. Values such as 0 or 31 parse but fall outside the range and are
        // refused.
        if (int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out var days)
            && days >= MinValidDays && days <= MaxValidDays)
            return days;

        throw new InvalidOperationException(
            $"Telcell: '{TelcellConfigKeys.ValidDays}' setting must be a whole number from " +
            $"{MinValidDays} to {MaxValidDays}.");
    }

    /// <summary>
    /// How the plugin runs, read strictly: anything that does not parse as the word <c>true</c>, in
    /// whatever case it was typed, is the live gateway.
    /// </summary>
    private bool ReadTestMode()
    {
        var text = GetConfig(TelcellConfigKeys.TestMode)?.Trim();

        // bool.TryParse ignores case and surrounding spaces, so "TRUE" selects the demo gateway,
        // while "yes" or "1" selects the live one.
        return bool.TryParse(text, out var enabled) && enabled;
    }

    /// <summary>
    /// A description the message can carry: Telcell's limit on length, and no control characters,
    /// whatever the host was handed — the description is written by the customer.
    /// </summary>
    private static string CleanDescription(string description, string fallback)
    {
        var kept = new StringBuilder();

        // A null description is read as empty and ends up as the order number.
        foreach (var character in description ?? string.Empty)
            // A newline inside a form value stops the transport meaning it as one.
            kept.Append(char.IsControl(character) ? ' ' : character);

        var text = kept.ToString().Trim();

        // The fallback is the order number, at most 64 characters, so it never reaches the length
        // cut below.
        if (text.Length == 0)
            text = fallback;

        if (text.Length <= MaxDescriptionLength)
            return text;

        // A surrogate pair cut in half at the limit would reach Telcell as the two lone halves it
        // cannot decode, and base64 of those is a message Telcell refuses.
        var take = char.IsHighSurrogate(text[MaxDescriptionLength - 1])
            ? MaxDescriptionLength - 1
            : MaxDescriptionLength;

        return text[..take];
    }
}
