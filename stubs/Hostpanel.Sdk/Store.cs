// Stand-in for the hosting panel's plugin SDK: the key/value store the panel hands a plugin.
namespace Hostpanel.Sdk.Plugins.Store;

/// <summary>The plugin's own key/value store.</summary>
public interface IPluginStore
{
    /// <summary>The value under <paramref name="key"/>, or null where there is none.</summary>
    Task<string?> GetAsync(string key, CancellationToken ct);

    Task SetAsync(string key, string value, CancellationToken ct);

    Task RemoveAsync(string key, CancellationToken ct);
}

/// <summary>A store whose entries can expire and be set only where absent.</summary>
public interface IPluginStoreAdvanced : IPluginStore
{
    /// <summary>Stores the value until <paramref name="timeToLive"/> has passed.</summary>
    Task SetAsync(string key, string value, TimeSpan timeToLive, CancellationToken ct);

    /// <summary>
    /// Stores the value only where the key holds nothing, with no expiry where
    /// <paramref name="timeToLive"/> is null, and says whether it stored.
    /// </summary>
    Task<bool> SetIfAbsentAsync(string key, string value, TimeSpan? timeToLive, CancellationToken ct);
}

/// <summary>The store's limits.</summary>
public static class PluginStoreLimits
{
    /// <summary>The longest time-to-live the store keeps an entry for.</summary>
    public static readonly TimeSpan MaxTimeToLive = TimeSpan.FromDays(90);
}
