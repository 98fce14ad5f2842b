/*
 * Checks the gateway's calls as the panel makes them. Starting a payment builds a signed invoice
 * form and registers the order, a status query reports what was recorded, and a refund is refused.
 * Confirmations are posted through the same helpers the callback tests use.
 */
using System.Text;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Payment;
using Renrelia.Hostpanel.Plugins.Telcell.Domain;
using static Renrelia.Hostpanel.Plugins.Telcell.Tests.Telcell;

namespace Renrelia.Hostpanel.Plugins.Telcell.Tests;

/// <summary>The jobs the panel calls the plugin for.</summary>
public class PaymentJobTests
{
    [Fact]
    public async Task StartingAPayment_SendsTheSignedFormAndRegistersTheOrder()
    {
        var gateway = Gateway(null, ("VALID_DAYS", "3"));

        var session = await gateway.CreatePaymentAsync(new PaymentInstruction(Order, 150000, "Plan", "en"), default);

        // The expected form is built by hand. Product and issuer_id are Base64 of UTF-8 text, and
        // 150000 minor units become 1500.00. The security code is the MD5 hex of key, shop id,
        // currency, price, product, issuer id and valid days, joined in that order.
        var product = Convert.ToBase64String(Encoding.UTF8.GetBytes("Plan"));
        var issuerId = Convert.ToBase64String(Encoding.UTF8.GetBytes(Order));
        var code = Md5Hex(ShopKey + ShopId + "֏" + "1500.00" + product + issuerId + "3");
        Assert.Equal(Order, session.OrderNumber);
        Assert.Equal(TelcellInvoiceUrl.Production, session.Url);
        Assert.Equal(TelcellInvoiceUrl.Production, session.Form.Action);
        // The fields must come in this exact order, not just as the same set.
        Assert.Equal(
        [
            new("issuer", ShopId), new("action", "PostInvoice"), new("currency", "֏"), new("price", "1500.00"),
            new("product", product), new("issuer_id", issuerId), new("valid_days", "3"), new("lang", "en"),
            new("security_code", code),
        ], session.Form.Fields);
        var status = await gateway.GetStatusAsync(Order, default);
        Assert.Equal((GatewayPaymentState.Pending, "registered"), (status.State, status.RawStatus));
    }

    [Fact]
    public async Task TelcellsResult_MarksTheOrderPaidOnceAndAsksTheHostToReadIt()
    {
        var gateway = Gateway();
        await Pay(gateway);
        var host = new ReadCounter();

        Assert.Equal((200, "OK"), await Post(gateway, Confirmation(), host));
        // The status is read between the two posts, so it shows the effect of the first one. The
        // second post must still answer OK without a second host read.
        var status = await gateway.GetStatusAsync(Order, default);
        Assert.Equal((200, "OK"), await Post(gateway, Confirmation(), host));

        Assert.Equal([Order], host.Orders);
        Assert.Equal(new GatewayPaymentStatus(GatewayPaymentState.Paid, null, "paid", 150000, "051"), status);
    }

    [Fact]
    public async Task StatusOfAnOrderNeverSent_IsPendingAndUnknown()
    {
        var status = await Gateway().GetStatusAsync("INV-404", default);

        // An order never sent reads as Pending with raw status unknown, not as failed.
        Assert.Equal(new GatewayPaymentStatus(GatewayPaymentState.Pending, null, "unknown"), status);
    }

    [Fact]
    public async Task Refund_IsRefused()
    {
        await Assert.ThrowsAsync<NotSupportedException>(() =>
            Gateway().RefundAsync(new RefundInstruction(Order, 150000, "asked"), default));
    }
}
