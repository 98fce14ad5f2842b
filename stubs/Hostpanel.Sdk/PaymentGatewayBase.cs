// Stand-in for the hosting panel's plugin SDK: the base class of a payment plugin.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Hostpanel.Sdk.Base;

/// <summary>The base of a payment plugin, holding the settings the panel hands it.</summary>
public abstract class PaymentGatewayBase
{
    private readonly IConfiguration _configuration;

    protected PaymentGatewayBase(string pluginId, IConfiguration configuration, ILogger logger)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        _configuration = configuration;
    }

    /// <summary>The plugin's setting <paramref name="key"/>, or null where it is not set.</summary>
    protected string? GetConfig(string key) => _configuration[key];
}
