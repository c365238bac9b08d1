namespace Accountmanager.Platforms;

/// <summary>League of Legends über den Riot Client.</summary>
public sealed class RiotPlatform : RiotGamePlatform
{
    public RiotPlatform(RiotClientEngine riot) : base(riot, "riot", "fas fa-chess-knight", "league_of_legends") { }
}
