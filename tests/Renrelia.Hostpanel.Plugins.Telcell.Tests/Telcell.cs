using System.Security.Cryptography;
using System.Text;
using Hostpanel.Host;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Host;
using Hostpanel.Sdk.Plugins.Payment;
using Hostpanel.Sdk.Plugins.Store;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Renrelia.Hostpanel.Plugins.Telcell.Application;

namespace Renrelia.Hostpanel.Plugins.Telcell.Tests;

/// <summary>Joins the plugin as the panel does, and speaks Telcell's side of the exchange.</summary>
internal static class Telcell
{
    public const string ShopId = "shop42";
    public const string ShopKey = "secret";
    public const string Order = "INV-1";

    /// <summary>A gateway with both shop settings, changed or removed (null) by <paramref name="settings"/>.</summary>
    public static TelcellPaymentGateway Gateway(IPluginStore? store = null, params (string Key, string? Value)[] settings)
    {
        var values = new Dictionary<string, string?> { ["SHOP_ID"] = ShopId, ["SHOP_KEY"] = ShopKey };
        foreach (var (key, value) in settings)
            values[key] = value;
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(values).Build();
        return new TelcellPaymentGateway(configuration, NullLogger<TelcellPaymentGateway>.Instance,
            store ?? new InMemoryPluginStore());
    }

    public static Task<PaymentSession> Pay(TelcellPaymentGateway gateway, string order = Order,
        string description = "Plan", string? language = null) =>
        gateway.CreatePaymentAsync(new PaymentInstruction(order, 150000, description, language), default);

    public static string Field(PaymentSession session, string name) =>
        session.Form.Fields.Single(field => field.Key == name).Value;

    /// <summary>
    /// Telcell's paid result for <see cref="Order"/> at 1500 drams, with <paramref name="change"/> made
    /// before it is signed; <paramref name="info"/> is posted, and signed where <paramref name="signInfo"/>.
    /// </summary>
    public static Dictionary<string, string> Confirmation(Action<Dictionary<string, string>>? change = null,
        string? info = null, bool signInfo = true)
    {
        var fields = new Dictionary<string, string>
        {
            ["buyer"] = "37499000000",
            ["currency"] = "֏",
            ["sum"] = "1500.00",
            ["description"] = "Paid",
            ["valid_days"] = "1",
            ["issuer_id"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(Order)),
        };
        change?.Invoke(fields);
        string[] signed = [ShopKey, ShopId, fields["buyer"], fields["currency"], fields["sum"],
            fields["description"], fields["valid_days"], fields["issuer_id"], .. signInfo && info is not null ? [info] : Array.Empty<string>()];
        if (info is not null)
            fields["info"] = info;
        fields["checksum"] = Md5Hex(string.Join('+', signed)).ToUpperInvariant();
        return fields;
    }

    /// <summary>Posts the fields form-encoded and answers the reply's status and body.</summary>
    public static async Task<(int Status, string Body)> Post(TelcellPaymentGateway gateway,
        Dictionary<string, string> fields, ReadCounter? host = null, PluginArea area = PluginArea.Callback)
    {
        var body = string.Join('&', fields.Select(f => $"{Uri.EscapeDataString(f.Key)}={Uri.EscapeDataString(f.Value)}"));
        var reply = await gateway.HandleAsync(
            new PluginCall(area, Encoding.UTF8.GetBytes(body), host ?? new ReadCounter()), default);
        return (reply.Status, Encoding.UTF8.GetString(reply.Body));
    }

    public static string Md5Hex(string text) =>
        Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
}

/// <summary>The panel's payment API, counting the orders it is asked to read again.</summary>
internal sealed class ReadCounter : IPluginHostPaymentApi
{
    public List<string> Orders { get; } = [];

    public Task RequestOrderReadAsync(string orderNumber, CancellationToken ct)
    {
        Orders.Add(orderNumber);
        return Task.CompletedTask;
    }
}

/// <summary>A store with no time-to-live and no set-if-absent.</summary>
internal sealed class PlainStore : IPluginStore
{
    public Dictionary<string, string> Entries { get; } = [];

    public Task<string?> GetAsync(string key, CancellationToken ct) =>
        Task.FromResult(Entries.GetValueOrDefault(key));

    public Task SetAsync(string key, string value, CancellationToken ct)
    {
        Entries[key] = value;
        return Task.CompletedTask;
    }

    public Task RemoveAsync(string key, CancellationToken ct)
    {
        Entries.Remove(key);
        return Task.CompletedTask;
    }
}
