/*
 * Runs the gateway through a payment and then posts Telcell result fields to it. Each test checks
 * the answer pair of HTTP status and body text, the recorded order status, and which orders the
 * host was asked to read. Each test starts from a fresh gateway, and most call Pay first so the
 * order is registered, because a result for an order never sent is refused. In these tests a
 * refusal comes back as 200 with REJECTED, except a call from the browser area, which gets 403.
 */
using System.Text;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Store;
using Renrelia.Hostpanel.Plugins.Telcell.Domain;
using Renrelia.Hostpanel.Plugins.Telcell.Infrastructure.Storage;
using static Renrelia.Hostpanel.Plugins.Telcell.Tests.Telcell;

namespace Renrelia.Hostpanel.Plugins.Telcell.Tests;

/// <summary>What Telcell's result post must hold to confirm a payment, and what the stores keep of it.</summary>
public class CallbackTests
{
    /// <summary>
    /// Each case spoils one field. The 1400.00 sum appears twice: unsigned, so the checksum no
    /// longer matches, and signed, so only the amount differs from the 1500.00 the order was sent
    /// for.
    /// </summary>
    [Theory]
    [InlineData("buyer", " ", true)]
    [InlineData("sum", "1400.00", false)]
    [InlineData("currency", "USD", true)]
    [InlineData("issuer_id", "INV-1", true)]
    [InlineData("issuer_id", "/w==", true)]
    [InlineData("sum", "0", true)]
    [InlineData("sum", "15.005", true)]
    [InlineData("sum", "1400.00", true)]
    public async Task ABadResult_IsRejectedAndLeavesTheOrderUnpaid(string field, string value, bool signed)
    {
        var gateway = Gateway();
        await Pay(gateway);
        // With signed set, the change goes through Confirmation before the checksum is made, and
        // the next line writes the same value again. Without it, only the next line applies the
        // change, after signing.
        var fields = signed ? Confirmation(f => f[field] = value) : Confirmation();
        fields[field] = value;
        var host = new ReadCounter();

        Assert.Equal((200, "REJECTED"), await Post(gateway, fields, host));
        // No host read was requested and the order is still registered, so a rejected result
        // changes nothing.
        Assert.Empty(host.Orders);
        Assert.Equal("registered", (await gateway.GetStatusAsync(Order, default)).RawStatus);
    }

    [Fact]
    public async Task AResultForAnOrderNeverSent_IsRejected()
    {
        var gateway = Gateway();

        Assert.Equal((200, "REJECTED"), await Post(gateway, Confirmation()));
        Assert.Equal("unknown", (await gateway.GetStatusAsync(Order, default)).RawStatus);
    }

    /// <summary>
    /// A repeated identical confirmation is accepted again, but one at 1400.00 is refused. With
    /// either store, the recorded amount stays at 150000 minor units.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task ASecondConfirmationAtAnotherAmount_IsRejectedWhateverTheStore(bool plainStore)
    {
        var gateway = Gateway(plainStore ? new PlainStore() : null);
        await Pay(gateway);

        Assert.Equal((200, "OK"), await Post(gateway, Confirmation()));
        Assert.Equal((200, "OK"), await Post(gateway, Confirmation()));
        Assert.Equal((200, "REJECTED"), await Post(gateway, Confirmation(f => f["sum"] = "1400.00")));
        Assert.Equal(150000, (await gateway.GetStatusAsync(Order, default)).AmountMinor);
    }

    [Fact]
    public async Task ACallInTheBrowserArea_IsForbidden()
    {
        var gateway = Gateway();
        await Pay(gateway);

        // The order must still be registered, as though nothing had been posted.
        Assert.Equal(403, (await Post(gateway, Confirmation(), area: PluginArea.Browser)).Status);
        Assert.Equal("registered", (await gateway.GetStatusAsync(Order, default)).RawStatus);
    }

    [Theory]
    [InlineData("SHOP_ID")]
    [InlineData("SHOP_KEY")]
    public async Task WithAShopSettingUnset_EveryResultIsRejected(string key)
    {
        // Passing null for a shop setting leaves it unset, and the gateway then refuses even a
        // correctly built confirmation.
        Assert.Equal((200, "REJECTED"), await Post(Gateway(null, (key, null)), Confirmation()));
    }

    /// <summary>
    /// Non-empty info is accepted only when it was signed. Empty info is accepted unsigned, so it
    /// is left out of the checksum.
    /// </summary>
    [Theory]
    [InlineData("note", true, "OK")]
    [InlineData("note", false, "REJECTED")]
    [InlineData("", false, "OK")]
    public async Task TheChecksum_TakesInfoOnlyWhenItIsNotEmpty(string info, bool signInfo, string answer)
    {
        var gateway = Gateway();
        await Pay(gateway);

        Assert.Equal((200, answer), await Post(gateway, Confirmation(info: info, signInfo: signInfo)));
    }

    [Fact]
    public async Task TheChecksum_IgnoresHexCase()
    {
        var gateway = Gateway();
        await Pay(gateway);
        var fields = Confirmation();
        // Only the case of the hex letters changes, so the same digest must still match.
        fields["checksum"] = fields["checksum"].ToLowerInvariant();

        Assert.Equal((200, "OK"), await Post(gateway, fields));
    }

    [Fact]
    public void TheFormBody_DecodesPlusAndEscapesAndKeepsTheFirstOfARepeatedName()
    {
        // A plus becomes a space and percent escapes decode as UTF-8. A name with no equals sign
        // gets an empty value, the repeated a keeps its first value 1, and the pair with an empty
        // name is dropped.
        var form = TelcellFormBody.Parse(Encoding.UTF8.GetBytes("a=1+2&b=%D6%8F&c&a=3&=x"));

        Assert.Equal(new Dictionary<string, string> { ["a"] = "1 2", ["b"] = "֏", ["c"] = "" }, form);
    }

    /// <summary>
    /// Malformed JSON under either the paid key or the order key makes the order read as unknown
    /// rather than throwing.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task AnUnreadableStoredEntry_ReadsAsAbsent(bool paid)
    {
        var store = new PlainStore();
        await store.SetAsync(paid ? TelcellStoreKeys.Paid(Order) : TelcellStoreKeys.Order(Order), "{not json", default);

        Assert.Equal("unknown", (await Gateway(store).GetStatusAsync(Order, default)).RawStatus);
    }
}
