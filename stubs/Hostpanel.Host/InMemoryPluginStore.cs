// Stand-in for the hosting panel's key/value store: entries live in memory until they expire.
using Hostpanel.Sdk.Plugins.Store;

namespace Hostpanel.Host;

/// <summary>The panel's plugin store, kept in memory, honouring each entry's time-to-live.</summary>
public sealed class InMemoryPluginStore : IPluginStoreAdvanced
{
    private readonly Dictionary<string, (string Value, DateTimeOffset? Expires)> _entries = new(StringComparer.Ordinal);

    public Task<string?> GetAsync(string key, CancellationToken ct)
    {
        lock (_entries)
            return Task.FromResult(Live(key));
    }

    public Task SetAsync(string key, string value, CancellationToken ct) => Set(key, value, null);

    public Task SetAsync(string key, string value, TimeSpan timeToLive, CancellationToken ct) =>
        Set(key, value, timeToLive);

    public Task<bool> SetIfAbsentAsync(string key, string value, TimeSpan? timeToLive, CancellationToken ct)
    {
        lock (_entries)
        {
            if (Live(key) is not null)
                return Task.FromResult(false);
            Set(key, value, timeToLive);
            return Task.FromResult(true);
        }
    }

    public Task RemoveAsync(string key, CancellationToken ct)
    {
        lock (_entries)
            _entries.Remove(key);
        return Task.CompletedTask;
    }

    private Task Set(string key, string value, TimeSpan? timeToLive)
    {
        lock (_entries)
            _entries[key] = (value, DateTimeOffset.UtcNow + timeToLive);
        return Task.CompletedTask;
    }

    /// <summary>The value under the key, dropping it first where it has expired. Called under the lock.</summary>
    private string? Live(string key)
    {
        if (!_entries.TryGetValue(key, out var entry))
            return null;
        if (entry.Expires is null || entry.Expires > DateTimeOffset.UtcNow)
            return entry.Value;
        _entries.Remove(key);
        return null;
    }
}
