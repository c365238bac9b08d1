using System.Text.Json.Serialization;

namespace Accountmanager.Platforms;

/// <summary>
/// Vom Nutzer hinzugefügte Plattform — anhand eines Suchbegriffs im Programme-Ordner
/// automatisch gesucht.
/// </summary>
public class CustomPlatformDefinition
{
    /// <summary>
    /// The JSON keys are camelCase. Id also selects the icon through GetPlatformIconPath.
    /// </summary>
    [JsonPropertyName("id")]
    public string Id { get; set; } = "";

    [JsonPropertyName("displayName")]
    public string DisplayName { get; set; } = "";

    [JsonPropertyName("searchPattern")]
    public string SearchPattern { get; set; } = "";
}
