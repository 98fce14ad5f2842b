// Stand-in for the hosting panel's plugin SDK: the payment plugin's contract and its messages.
using System.Globalization;
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Payment;

/// <summary>What the panel calls on a payment plugin.</summary>
public interface IPaymentPlugin
{
    /// <summary>The ISO 4217 code of the currency the plugin takes.</summary>
    string CurrencyCode { get; }

    Task<PaymentSession> CreatePaymentAsync(PaymentInstruction instruction, CancellationToken ct);

    Task<GatewayPaymentStatus> GetStatusAsync(string gatewayOrderId, CancellationToken ct);

    Task<string> RefundAsync(RefundInstruction instruction, CancellationToken ct);
}

/// <summary>A payment to start; <paramref name="Language"/> is the customer's ISO language code.</summary>
public sealed record PaymentInstruction(string OrderNumber, long AmountMinor, string Description, string? Language);

/// <summary>A form the customer's browser posts to <paramref name="Action"/>, its fields in order.</summary>
public sealed record PaymentFormPost(string Action, IReadOnlyList<KeyValuePair<string, string>> Fields);

/// <summary>A started payment: where the customer is sent, and the form that takes them there.</summary>
public sealed record PaymentSession(string OrderNumber, string Url, PaymentFormPost Form);

/// <summary>An order's payment state as the plugin knows it.</summary>
public sealed record GatewayPaymentStatus(
    GatewayPaymentState State,
    string? FailureReason,
    string RawStatus,
    long? AmountMinor = null,
    string? Currency = null);

/// <summary>Whose payment to refund, how much, and why.</summary>
public sealed record RefundInstruction(string OrderNumber, long AmountMinor, string Reason);

/// <summary>Converts amounts between minor units and decimal text, by the currency's ISO 4217 code.</summary>
public static class PluginMoney
{
    private static readonly Dictionary<string, int> Decimals = new(StringComparer.OrdinalIgnoreCase)
    {
        ["051"] = 2,
    };

    /// <summary>The amount as invariant decimal text with the currency's decimals, e.g. "1500.00".</summary>
    public static string ToDecimalText(long amountMinor, string currency)
    {
        var decimals = DecimalsOf(currency);
        return (amountMinor / Scale(decimals)).ToString("F" + decimals, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Reads a plain decimal number in minor units. Throws <see cref="FormatException"/> for other
    /// text or more decimals than the currency has, and <see cref="OverflowException"/> where the
    /// amount does not fit a long.
    /// </summary>
    public static long ToMinorUnits(string text, string currency)
    {
        var decimals = DecimalsOf(currency);
        var value = decimal.Parse(text,
            NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
        if (value.Scale > decimals)
            throw new FormatException($"'{text}' has more than {decimals} decimals.");
        return decimal.ToInt64(value * Scale(decimals));
    }

    private static int DecimalsOf(string currency) =>
        Decimals.TryGetValue(currency, out var decimals)
            ? decimals
            : throw new ArgumentException($"Unknown currency '{currency}'.", nameof(currency));

    private static decimal Scale(int decimals) => (decimal)Math.Pow(10, decimals);
}
