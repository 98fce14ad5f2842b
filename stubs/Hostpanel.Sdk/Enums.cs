// Stand-in for the hosting panel's plugin SDK: its enumerations.
namespace Hostpanel.Sdk.Plugins.Enums;

/// <summary>An order's payment state.</summary>
public enum GatewayPaymentState
{
    Pending,
    Paid,
}

/// <summary>Where a call to a plugin's endpoints came in.</summary>
public enum PluginArea
{
    /// <summary>A gateway's server-to-server post.</summary>
    Callback,

    /// <summary>The customer's browser.</summary>
    Browser,
}
