/*
 * Checks how the shop settings, the order number and the description shape the invoice form, and
 * which bad inputs make starting a payment throw. Each test overrides one setting with a key and
 * value pair, where a null value leaves it unset. It then reads single fields from the returned
 * session.
 */
using System.Text;
using Renrelia.Hostpanel.Plugins.Telcell.Domain;
using static Renrelia.Hostpanel.Plugins.Telcell.Tests.Telcell;

namespace Renrelia.Hostpanel.Plugins.Telcell.Tests;

/// <summary>How the settings, the order and the description shape the payment form.</summary>
public class SettingsAndFormTests
{
    [Theory]
    [InlineData("SHOP_ID")]
    [InlineData("SHOP_KEY")]
    public async Task AMissingShopSetting_ThrowsAndRecordsNothing(string key)
    {
        var gateway = Gateway(null, (key, null));

        // The throw happens before anything is recorded, so the order stays unknown.
        await Assert.ThrowsAsync<InvalidOperationException>(() => Pay(gateway));
        Assert.Equal("unknown", (await gateway.GetStatusAsync(Order, default)).RawStatus);
    }

    /// <summary>
    /// A blank setting falls back to 1 day. The setting 07 is sent as 7, so the value is parsed as
    /// a number and written out again.
    /// </summary>
    [Theory]
    [InlineData(" ", "1")]
    [InlineData("07", "7")]
    public async Task ValidDays_DefaultsWhenBlankAndReadsLeadingZeros(string setting, string sent)
    {
        Assert.Equal(sent, Field(await Pay(Gateway(null, ("VALID_DAYS", setting))), "valid_days"));
    }

    /// <summary>
    /// 0 and 31 fall outside the accepted range. A sign or a decimal point is refused even when the
    /// value is whole.
    /// </summary>
    [Theory]
    [InlineData("0")]
    [InlineData("31")]
    [InlineData("+5")]
    [InlineData("5.0")]
    public async Task ValidDays_OutOfRangeOrNotAWholeNumber_Throws(string setting)
    {
        await Assert.ThrowsAsync<InvalidOperationException>(() => Pay(Gateway(null, ("VALID_DAYS", setting))));
    }

    [Theory]
    [InlineData("TRUE", TelcellInvoiceUrl.Test)]
    [InlineData("yes", TelcellInvoiceUrl.Production)]
    public async Task TestMode_OnlyTrueInAnyCasePicksTheTestAddress(string setting, string address)
    {
        Assert.Equal(address, (await Pay(Gateway(null, ("TEST_MODE", setting)))).Url);
    }

    /// <summary>
    /// The instruction's language wins over the setting, and hy is sent as am. With neither given,
    /// the form says am.
    /// </summary>
    [Theory]
    [InlineData("ru", "en", "ru")]
    [InlineData("hy", "en", "am")]
    [InlineData(null, "en", "en")]
    [InlineData(null, null, "am")]
    public async Task Language_ComesFromTheInstructionThenTheSettingThenArmenian(
        string? instruction, string? setting, string sent)
    {
        var session = await Pay(Gateway(null, ("LANGUAGE", setting)), language: instruction);

        Assert.Equal(sent, Field(session, "lang"));
    }

    [Fact]
    public async Task AnOrderNumberOver64Characters_Throws()
    {
        // 65 characters is one over the accepted length.
        await Assert.ThrowsAsync<ArgumentException>(() => Pay(Gateway(), new string('9', 65)));
    }

    [Fact]
    public async Task AnOrderAlreadyPaid_CannotBeStartedAgain()
    {
        var gateway = Gateway();
        await Pay(gateway);
        // Once the confirmation is posted, the order counts as paid, and starting it again throws.
        await Post(gateway, Confirmation());

        await Assert.ThrowsAsync<InvalidOperationException>(() => Pay(gateway));
    }

    /// <summary>
    /// Each CR and LF becomes a space, and whitespace-only text falls back to the order number.
    /// Text is cut to 255 characters, and an emoji that would cross the cut is dropped whole rather
    /// than split.
    /// </summary>
    public static TheoryData<string, string> Descriptions => new()
    {
        { "Plan\r\nMonthly", "Plan  Monthly" },
        { " \t ", Order },
        { new string('a', 300), new string('a', 255) },
        { new string('a', 254) + "😀", new string('a', 254) },
    };

    [Theory]
    [MemberData(nameof(Descriptions))]
    public async Task TheDescription_LosesControlCharactersFallsBackToTheOrderAndIsCut(string description, string sent)
    {
        var product = Field(await Pay(Gateway(), description: description), "product");

        Assert.Equal(sent, Encoding.UTF8.GetString(Convert.FromBase64String(product)));
    }
}
