namespace Accountmanager.Platforms;

/// <summary>
/// Die bekannten Plattformen nach Id (Groß-/Kleinschreibung egal), in der Reihenfolge des Hinzufügens.
/// </summary>
public sealed class PlatformRegistry
{
    private readonly List<IGamePlatform> _platforms = new();

    public IReadOnlyList<IGamePlatform> All => _platforms;

    /// <summary>
    /// A platform whose id is already known replaces the old one in its place.
    /// </summary>
    public void Register(IGamePlatform platform)
    {
        var index = IndexOf(platform.Id);
        if (index < 0) _platforms.Add(platform);
        else _platforms[index] = platform;
    }

    public void Unregister(string id)
    {
        var index = IndexOf(id);
        if (index >= 0) _platforms.RemoveAt(index);
    }

    public IGamePlatform? Get(string id)
    {
        var index = IndexOf(id);
        return index < 0 ? null : _platforms[index];
    }

    private int IndexOf(string id)
        => _platforms.FindIndex(p => string.Equals(p.Id, id, StringComparison.OrdinalIgnoreCase));
}
