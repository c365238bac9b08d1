/*
 * Carries the inputs for one login: the account, the install path, an optional session and a
 * progress callback.
 */
namespace Accountmanager.Platforms;

public sealed class LoginRequest
{
    public required Account Account { get; init; }
    public required string InstallPath { get; init; }
    public string? Session { get; init; }
    public required Action<int, int, string, string> Report { get; init; }
    /// <summary>
    /// If left unset, this is the default token, which never signals cancellation.
    /// </summary>
    public CancellationToken Ct { get; init; }
}
