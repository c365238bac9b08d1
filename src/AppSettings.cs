using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Accountmanager.Platforms;

namespace Accountmanager;

/// <summary>
/// Every setter writes the whole file at once through Save, so there is no partial or batched
/// update.
/// </summary>
public class AppSettings
{
    /// <summary>
    /// Absolute path to the key file.
    /// </summary>
    [JsonPropertyName("keyFilePath")]
    public string KeyFilePath { get; set; } = "";

    /// <summary>
    /// Optional per-platform path OVERRIDES. Empty entry or missing key means
    /// no override.
    /// </summary>
    [JsonPropertyName("platformPaths")]
    public Dictionary<string, string> PlatformPaths { get; set; } = new();

    /// <summary>
    /// Clipboard chain toggle. Enabled by default.
    /// </summary>
    [JsonPropertyName("clipboardChain")]
    public bool ClipboardChain { get; set; } = true;

    /// <summary>
    /// User-defined platforms shown alongside the built-in ones.
    /// </summary>
    [JsonPropertyName("customPlatforms")]
    public List<CustomPlatformDefinition> CustomPlatforms { get; set; } = new();

    /// <summary>
    /// Built-in platform IDs the user has removed.
    /// </summary>
    [JsonPropertyName("removedBuiltInPlatformIds")]
    public List<string> RemovedBuiltInPlatformIds { get; set; } = new();

    /// <summary>
    /// Per-platform CUSTOM LOGO overrides. Empty map (default) leaves every platform
    /// using its built-in icon.
    /// </summary>
    [JsonPropertyName("platformIconPaths")]
    public Dictionary<string, string> PlatformIconPaths { get; set; } = new();

    /// <summary>
    /// Per-platform public STATS-PAGE URL template. Supported placeholders are
    /// {name}, {tag}, {region}. Example: "https://op.gg/lol/summoners/{region}/{name}-{tag}".
    /// An empty template means "no stats URL" for that platform.
    /// </summary>
    [JsonPropertyName("platformStatsUrls")]
    public Dictionary<string, string> PlatformStatsUrls { get; set; } = new();

    /// <summary>
    /// One-shot migration flag for the legacy DPAPI upgrade.
    /// </summary>
    [JsonPropertyName("migratedFromDpapi")]
    public bool MigratedFromDpapi { get; set; }

    /// <summary>
    /// Lookup helper. Empty / missing means no override.
    /// </summary>
    public string? GetPlatformPathOverride(string platformId) =>
        PlatformPaths.TryGetValue(platformId, out var p) && !string.IsNullOrEmpty(p) ? p : null;

    /// <summary>
    /// Setter that also persists. Pass empty string or null to clear.
    /// </summary>
    public void SetPlatformPathOverride(string platformId, string? path)
    {
        // Null and empty both remove the key instead of storing an empty value, so the lookup
        // contract stays "missing means no override".
        if (string.IsNullOrEmpty(path))
        {
            PlatformPaths.Remove(platformId);
        }
        else
        {
            PlatformPaths[platformId] = path;
        }
        Save();
    }

    /// <summary>
    /// Persists the clipboard chain toggle.
    /// </summary>
    public void SetClipboardChain(bool enabled)
    {
        ClipboardChain = enabled;
        Save();
    }

    /// <summary>
    /// Lookup the user-set logo for <paramref name="platformId"/>.
    /// Returns null when no override is configured. Same contract as
    /// <see cref="GetPlatformPathOverride"/>.
    /// </summary>
    public string? GetPlatformIconPath(string platformId) =>
        PlatformIconPaths.TryGetValue(platformId, out var p) && !string.IsNullOrEmpty(p) ? p : null;

    /// <summary>
    /// Persists a per-platform logo override. Pass empty/null to remove the override
    /// and revert to the built-in icon.
    /// </summary>
    public void SetPlatformIconPath(string platformId, string? relativePath)
    {
        if (string.IsNullOrEmpty(relativePath))
        {
            PlatformIconPaths.Remove(platformId);
        }
        else
        {
            PlatformIconPaths[platformId] = relativePath;
        }
        Save();
    }

    /// <summary>
    /// Built-in defaults for the stats feature, used when the user has not set a
    /// template for the platform.
    /// </summary>
    [JsonIgnore]
    private static readonly Dictionary<string, string> DefaultStatsUrls = new()
    {
        ["riot"] = "https://op.gg/lol/summoners/{region}/{name}-{tag}",
        ["valorant"] = "https://tracker.gg/valorant/profile/riot/{name}%23{tag}/overview",
    };

    /// <summary>
    /// Lookup the per-platform stats-URL template. Falls back to DefaultStatsUrls when
    /// the user has not set anything; an empty string is the explicit "no statistics for
    /// this platform" answer and is preserved verbatim if the user pinned it.
    /// </summary>
    public string GetPlatformStatsUrl(string platformId) =>
        PlatformStatsUrls.TryGetValue(platformId, out var u)
            ? u
            : DefaultStatsUrls.TryGetValue(platformId, out var d) ? d : "";

    /// <summary>
    /// Persists a per-platform stats-URL template, trimmed; an empty string disables
    /// stats for this platform.
    /// </summary>
    public void SetPlatformStatsUrl(string platformId, string template)
    {
        // Unlike the path and icon setters, an empty value is stored rather than removed, because
        // a stored "" pins "no stats" and hides the built-in default.
        PlatformStatsUrls[platformId] = template?.Trim() ?? "";
        Save();
    }

    /// <summary>
    /// Builds a final stats-page URL by substituting placeholders in the stored template.
    /// Returns null when the template is empty, a placeholder it uses has no value, or
    /// the result is not an absolute http/https URI. Every substituted segment is
    /// percent-encoded.
    /// </summary>
    public string? BuildStatsUrl(string platformId, string? name, string? tag, string? region)
    {
        var template = GetPlatformStatsUrl(platformId);
        if (string.IsNullOrWhiteSpace(template))
            return null;

        // A template only needs the values it actually references; for example a template without
        // {region} still builds when region is null.
        if (template.Contains("{name}") && string.IsNullOrWhiteSpace(name)) return null;
        if (template.Contains("{tag}") && string.IsNullOrWhiteSpace(tag)) return null;
        if (template.Contains("{region}") && string.IsNullOrWhiteSpace(region)) return null;

        // The values are escaped before substitution, so a name like "a/b" becomes "a%2Fb" and
        // cannot add path segments. The template itself is not escaped, which keeps literals such
        // as "%23" intact.
        var built = template
            .Replace("{name}", Uri.EscapeDataString(name ?? ""))
            .Replace("{tag}", Uri.EscapeDataString(tag ?? ""))
            .Replace("{region}", Uri.EscapeDataString(region ?? ""));

        // This rejects a template that is relative or malformed once the placeholders are filled.
        if (!Uri.TryCreate(built, UriKind.Absolute, out var uri))
            return null;

        // Only web links get through; file:, javascript: and other schemes return null.
        if (uri.Scheme is not ("http" or "https"))
            return null;

        // AbsoluteUri gives the normalized, escaped form of the URI instead of the raw built
        // string.
        return uri.AbsoluteUri;
    }

    [JsonIgnore]
    private static string SettingsPath => Path.Combine(
        System.Windows.Forms.Application.StartupPath, "settings.json");

    /// <summary>
    /// A missing, unreadable or corrupt file falls back to defaults without any error, so a bad
    /// settings.json is replaced on the next Save.
    /// </summary>
    public static AppSettings Load()
    {
        if (!File.Exists(SettingsPath))
        {
            return new AppSettings();
        }

        try
        {
            var json = File.ReadAllText(SettingsPath);
            // A JSON "null" file deserializes to null, so it needs the same fallback.
            return JsonSerializer.Deserialize<AppSettings>(json) ?? new AppSettings();
        }
        catch
        {
            return new AppSettings();
        }
    }

    public void Save()
    {
        var options = new JsonSerializerOptions { WriteIndented = true };
        var json = JsonSerializer.Serialize(this, options);
        // This is not wrapped in a try block, so an I/O failure reaches the caller of any setter.
        File.WriteAllText(SettingsPath, json);
    }
}
