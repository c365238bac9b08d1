using System.IO;
using Accountmanager.Platforms;

namespace Accountmanager.Tests;

public class SignInTests : IDisposable
{
    private readonly TempDir _tmp = new();
    private readonly RiotClientEngine _riot;

    public SignInTests()
    {
        // The engine keeps its session file under the user's local data folder; here, under _tmp.
        var dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_tmp.Path, "local"));
        _riot = new RiotClientEngine();
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
    }

    public void Dispose() => _tmp.Dispose();

    private string Log => Path.Combine(_tmp.Path, "client.log");

    private LoginRequest Request(Account account, string exe, string? session = null, CancellationToken ct = default,
        Action<int, int, string, string>? report = null) => new()
    {
        Account = account,
        InstallPath = Support.InstallClient(_tmp.Path, exe),
        Session = session,
        Report = report ?? ((_, _, _, _) => { }),
        Ct = ct
    };

    [Theory]
    [InlineData("riot", "league_of_legends")]
    [InlineData("valorant", "valorant")]
    public async Task Saved_session_lands_in_the_session_file_and_the_client_starts_the_game(string id, string product)
    {
        IGamePlatform platform = id == "riot" ? new RiotPlatform(_riot) : new ValorantPlatform(_riot);
        var steps = new List<int>();
        var outcome = await platform.LoginAsync(Request(new Account { Name = "Faker" }, "RiotClientServices.exe",
            "session: saved", report: (step, total, _, _) => steps.Add(step * 10 + total)));

        Assert.True(outcome.Ok);
        Assert.StartsWith(_tmp.Path, _riot.SessionFile);
        Assert.Equal("session: saved", File.ReadAllText(_riot.SessionFile));
        Assert.Equal(new[] { 13, 23, 33 }, steps);
        Assert.Equal(new[] { $"RiotClientServices.exe|--launch-product={product} --launch-patchline=live|{_tmp.Path}" },
            Support.WaitForLog(Log, 1));
    }

    [Fact]
    public async Task Without_a_session_the_client_starts_and_a_capture_is_needed()
    {
        var outcome = await new RiotPlatform(_riot).LoginAsync(Request(new Account { Name = "Faker" }, "RiotClientServices.exe"));

        Assert.False(outcome.Ok);
        Assert.True(outcome.NeedsSessionCapture);
        Assert.Single(Support.WaitForLog(Log, 1));
        Assert.False(File.Exists(_riot.SessionFile));
    }

    [Fact]
    public async Task Cancelled_sign_in_writes_and_starts_nothing()
    {
        var request = Request(new Account(), "RiotClientServices.exe", "session", new CancellationToken(canceled: true));

        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => new ValorantPlatform(_riot).LoginAsync(request));
        Assert.False(File.Exists(_riot.SessionFile));
        Assert.False(File.Exists(Log));
    }

    [Fact]
    public void Capture_reads_the_session_file_or_changes_nothing()
    {
        var account = new Account { Name = "Faker" };
        Assert.False(_riot.CaptureSession(account).Ok);
        Assert.Equal("", account.Session);
        Assert.Equal("", account.SessionCaptured);

        Directory.CreateDirectory(Path.GetDirectoryName(_riot.SessionFile)!);
        File.WriteAllText(_riot.SessionFile, "session: live");
        Assert.True(_riot.CaptureSession(account).Ok);
        Assert.Equal("session: live", account.Session);
        Assert.NotEqual("", account.SessionCaptured);
    }

    [Fact]
    public async Task Steam_without_a_password_fails_and_starts_nothing()
    {
        var outcome = await new SteamPlatform(null!).LoginAsync(Request(new Account { Username = "gaben" }, "steam.exe"));

        Assert.False(outcome.Ok);
        Assert.False(File.Exists(Log));
    }

    [Fact]
    public async Task Steam_shuts_down_then_logs_in_with_the_account()
    {
        var account = new Account { Username = "gaben", Password = "hunter2" };
        var outcome = await new SteamPlatform(null!).LoginAsync(Request(account, "steam.exe"));

        Assert.True(outcome.Ok);
        Assert.Equal(new[] { $"steam.exe|-shutdown|{_tmp.Path}", $"steam.exe|-login gaben hunter2|{_tmp.Path}" },
            Support.WaitForLog(Log, 2));
    }

    [Fact]
    public void Clipboard_chain_copies_username_then_password_only_after_an_unfinished_sign_in()
    {
        var account = new Account { Username = "user", Password = "secret" };
        var unfinished = LoginOutcome.Fail("Client gestartet");

        Assert.Equal(new[] { "user", "secret" }, Form1.ClipboardChainValues(true, unfinished, account));
        Assert.Empty(Form1.ClipboardChainValues(false, unfinished, account));
        Assert.Empty(Form1.ClipboardChainValues(true, LoginOutcome.Success("angemeldet"), account));
        Assert.Empty(Form1.ClipboardChainValues(true, unfinished, new Account { Password = "secret" }));
    }
}
