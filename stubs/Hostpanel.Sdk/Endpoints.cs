// Stand-in for the hosting panel's plugin SDK: the calls the panel routes to a plugin.
using System.Text.Json;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Host;

namespace Hostpanel.Sdk.Plugins.Endpoints;

/// <summary>A plugin that answers requests the panel routes to it.</summary>
public interface IPluginEndpoints
{
    Task<PluginReply> HandleAsync(PluginCall call, CancellationToken ct);
}

/// <summary>A routed request: its area, its raw body, and the panel to call back.</summary>
public sealed record PluginCall(PluginArea Area, ReadOnlyMemory<byte> Body, IPluginHostApi Host);

/// <summary>What the panel writes back: the status, the content type and the body.</summary>
public sealed record PluginReply(int Status, byte[] Body, string ContentType)
{
    /// <summary>An error reply carrying a machine-readable code.</summary>
    public static PluginReply Problem(int status, string code) =>
        new(status, JsonSerializer.SerializeToUtf8Bytes(new { status, code }), "application/problem+json");

    /// <summary>A reply written out exactly as given.</summary>
    public static PluginReply Raw(int status, byte[] body, string contentType) => new(status, body, contentType);
}
