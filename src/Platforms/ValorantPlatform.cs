namespace Accountmanager.Platforms;

/// <summary>Valorant über den Riot Client.</summary>
public sealed class ValorantPlatform : RiotGamePlatform
{
    public ValorantPlatform(RiotClientEngine riot) : base(riot, "valorant", "fas fa-crosshairs", "valorant") { }
}
