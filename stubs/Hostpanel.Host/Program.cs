// Stand-in for the hosting panel: it loads the Telcell plugin with settings from the command line
// (KEY=value), a console logger and an in-memory store, then calls it with one command a line read
// from standard input.
using System.Globalization;
using System.Text;
using Hostpanel.Host;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Host;
using Hostpanel.Sdk.Plugins.Payment;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Renrelia.Hostpanel.Plugins.Telcell.Application;

var configuration = new ConfigurationBuilder().AddCommandLine(args).Build();

// Disposing the factory flushes the console logger before the program ends.
using (var loggers = LoggerFactory.Create(builder => builder.AddConsole()))
{
    var gateway = new TelcellPaymentGateway(
        configuration, loggers.CreateLogger<TelcellPaymentGateway>(), new InMemoryPluginStore());
    IPaymentPlugin payments = gateway;
    IPluginEndpoints endpoints = gateway;
    var host = new ConsolePaymentHost();

    while (Console.ReadLine() is { } line)
    {
        try
        {
            switch (line.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault())
            {
                case null:
                    break;
                case "pay":
                {
                    var words = Words(line, 4, "pay ORDER AMOUNT_MINOR LANGUAGE DESCRIPTION...");
                    var session = await payments.CreatePaymentAsync(new PaymentInstruction(
                        words[1], Amount(words[2]), words[4], words[3] == "-" ? null : words[3]), default);
                    Console.WriteLine(session.Url);
                    foreach (var field in session.Form.Fields)
                        Console.WriteLine($"{field.Key}={field.Value}");
                    break;
                }
                case "post":
                {
                    var words = Words(line, 3, "post AREA BODY");
                    if (!Enum.TryParse<PluginArea>(words[1], ignoreCase: true, out var area))
                        throw new FormatException($"'{words[1]}' is not an area.");
                    var reply = await endpoints.HandleAsync(
                        new PluginCall(area, Encoding.UTF8.GetBytes(words[2]), host), default);
                    Console.WriteLine($"{reply.Status} {reply.ContentType}");
                    Console.WriteLine(Encoding.UTF8.GetString(reply.Body));
                    break;
                }
                case "status":
                {
                    var words = Words(line, 2, "status ORDER");
                    var status = await payments.GetStatusAsync(words[1], default);
                    Console.WriteLine(
                        $"{status.State} {status.RawStatus} {status.AmountMinor?.ToString() ?? "-"} {status.Currency ?? "-"}");
                    break;
                }
                case "refund":
                {
                    var words = Words(line, 3, "refund ORDER AMOUNT_MINOR REASON...");
                    Console.WriteLine(await payments.RefundAsync(
                        new RefundInstruction(words[1], Amount(words[2]), words[3]), default));
                    break;
                }
                case var other:
                    throw new FormatException($"'{other}' is not a command: pay, post, status or refund.");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"error: {ex.GetType().Name}: {ex.Message}");
        }
    }
}

// The command's first words, with the rest of the line (blank where there is none) after them.
static string[] Words(string line, int required, string usage)
{
    var words = line.Split(' ', required + 1, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    if (words.Length < required)
        throw new FormatException($"usage: {usage}");
    return words.Length > required ? words : [.. words, string.Empty];
}

static long Amount(string text) => long.Parse(text, NumberStyles.None, CultureInfo.InvariantCulture);

/// <summary>The panel's payment API: it prints each order the plugin asks it to read again.</summary>
internal sealed class ConsolePaymentHost : IPluginHostPaymentApi
{
    public Task RequestOrderReadAsync(string orderNumber, CancellationToken ct)
    {
        Console.WriteLine($"host: reading order {orderNumber} again");
        return Task.CompletedTask;
    }
}
