// Stand-in for the hosting panel's plugin SDK: what a plugin may ask of the panel.
namespace Hostpanel.Sdk.Plugins.Host;

/// <summary>The panel as a plugin sees it.</summary>
public interface IPluginHostApi
{
}

/// <summary>A panel that takes payments.</summary>
public interface IPluginHostPaymentApi : IPluginHostApi
{
    /// <summary>Asks the panel to read the order's payment status from the plugin again.</summary>
    Task RequestOrderReadAsync(string orderNumber, CancellationToken ct);
}
