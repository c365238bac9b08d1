using System.Diagnostics;
using System.IO;
using Accountmanager.Platforms;

namespace Accountmanager;

/// <summary>
/// Hauptfenster: links die Plattformen, rechts die Accounts der gewählten Plattform.
/// </summary>
public sealed class Form1 : Form
{
    private readonly AppSettings _settings;
    private readonly List<Account> _accounts;
    private readonly RiotClientEngine _riot;
    /// <summary>Bricht eine laufende Anmeldung ab, wenn das Fenster schließt.</summary>
    private readonly CancellationTokenSource _closing = new();

    private readonly ImageList _logos = new() { ImageSize = new Size(24, 24), ColorDepth = ColorDepth.Depth32Bit };
    private readonly ListView _platformList = NewList();
    private readonly ListView _accountList = NewList();
    private readonly CheckBox _clipboardChain = new() { Text = "Zwischenablage-Kette", AutoSize = true };
    private readonly Label _status = new() { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
    private readonly ProgressBar _progress = new() { Dock = DockStyle.Right, Width = 200 };
    private Button _saveSession = null!;

    internal PlatformRegistry Registry { get; } = new();

    /// <summary>Der Satz der Migration beim Start; null, wenn nichts umgezogen ist.</summary>
    internal string? MigrationSummary { get; }

    public Form1()
    {
        _settings = AppSettings.Load();
        _accounts = AccountStore.Load();
        _riot = new RiotClientEngine();
        foreach (var platform in BuiltInPlatforms.Create(_riot, this))
            if (!_settings.RemovedBuiltInPlatformIds.Contains(platform.Id, StringComparer.OrdinalIgnoreCase))
                Registry.Register(platform);
        foreach (var def in _settings.CustomPlatforms)
            Registry.Register(new CustomPlatform(this, _settings, def));

        MigrationSummary = CustomPlatformMigration.Summary(CustomPlatformMigration.Run(_settings, _accounts, Registry));
        if (MigrationSummary != null) AccountStore.Save(_accounts);

        BuildLayout();
        RefreshPlatforms();
        Shown += (_, _) => { if (MigrationSummary != null) ShowInfo(MigrationSummary); };
        FormClosing += (_, _) => _closing.Cancel();
    }

    private IGamePlatform? SelectedPlatform =>
        _platformList.SelectedItems.Count > 0 ? _platformList.SelectedItems[0].Tag as IGamePlatform : null;

    private Account? SelectedAccount =>
        _accountList.SelectedItems.Count > 0 ? _accountList.SelectedItems[0].Tag as Account : null;

    private static ListView NewList() => new()
    {
        Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false
    };

    private void BuildLayout()
    {
        Text = "Account Manager";
        Width = 1100;
        Height = 600;
        StartPosition = FormStartPosition.CenterScreen;

        _platformList.Columns.Add("Plattform", 240);
        _platformList.SmallImageList = _logos;
        _platformList.SelectedIndexChanged += (_, _) => RefreshAccounts();
        foreach (var (title, width) in new[] { ("Name", 150), ("Tag", 90), ("Region", 70), ("Benutzername", 150), ("Session", 130) })
            _accountList.Columns.Add(title, width);

        _clipboardChain.Checked = _settings.ClipboardChain;
        _clipboardChain.CheckedChanged += (_, _) => _settings.SetClipboardChain(_clipboardChain.Checked);
        _saveSession = NewButton("Session speichern", SaveSession);

        var platformBox = new GroupBox { Text = "Plattformen", Dock = DockStyle.Fill };
        platformBox.Controls.Add(_platformList);
        platformBox.Controls.Add(ButtonRow(
            NewButton("Starten", StartPlatform),
            NewButton("Pfad wählen", ChoosePath),
            NewButton("Pfad zurücksetzen", ClearPath),
            NewButton("Logo", ChooseLogo),
            NewButton("Statistik-Vorlage", EditStatsTemplate),
            NewButton("Plattform hinzufügen", AskCustomPlatform),
            NewButton("Plattform entfernen", AskRemovePlatform)));

        var accountBox = new GroupBox { Text = "Accounts", Dock = DockStyle.Fill };
        accountBox.Controls.Add(_accountList);
        accountBox.Controls.Add(ButtonRow(
            NewButton("Anmelden", () => { if (SelectedAccount is { } account) _ = SignInAsync(account); }),
            _saveSession,
            NewButton("Statistik", OpenSelectedStats),
            NewButton("Account hinzufügen", AskAccount),
            NewButton("Account löschen", AskDeleteAccount),
            _clipboardChain));

        var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
        table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 35));
        table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 65));
        table.Controls.Add(platformBox);
        table.Controls.Add(accountBox);

        var statusBar = new Panel { Dock = DockStyle.Bottom, Height = 26 };
        statusBar.Controls.Add(_status);
        statusBar.Controls.Add(_progress);
        Controls.Add(table);
        Controls.Add(statusBar);
    }

    private static Button NewButton(string text, Action click)
    {
        var button = new Button { Text = text, AutoSize = true };
        button.Click += (_, _) => click();
        return button;
    }

    private static FlowLayoutPanel ButtonRow(params Control[] controls)
    {
        var row = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, Padding = new Padding(4) };
        row.Controls.AddRange(controls);
        return row;
    }

    private void ShowInfo(string message) =>
        MessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Information);

    private bool Confirm(string question) =>
        MessageBox.Show(this, question, Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;

    // ----- Plattformen ------------------------------------------------------

    private void RefreshPlatforms(string? selectId = null)
    {
        selectId ??= SelectedPlatform?.Id;
        _platformList.BeginUpdate();
        _platformList.Items.Clear();
        _logos.Images.Clear();
        foreach (var platform in Registry.All)
        {
            var item = new ListViewItem(platform.DisplayName) { Tag = platform };
            if (LoadLogo(platform) is { } logo)
            {
                _logos.Images.Add(platform.Id, logo);
                item.ImageKey = platform.Id;
            }
            _platformList.Items.Add(item);
            item.Selected = string.Equals(platform.Id, selectId, StringComparison.OrdinalIgnoreCase);
        }
        _platformList.EndUpdate();
        RefreshAccounts();
    }

    /// <summary>
    /// Eigenes Logo vor dem der Plattform, beide relativ zum Programmordner. Die Datei wird
    /// ganz gelesen, damit sie nicht gesperrt bleibt und ersetzt werden kann.
    /// </summary>
    private Image? LoadLogo(IGamePlatform platform)
    {
        var relative = _settings.GetPlatformIconPath(platform.Id) ?? platform.IconImagePath;
        if (relative == null) return null;
        var file = Path.Combine(Application.StartupPath, relative);
        try
        {
            return File.Exists(file) ? Image.FromStream(new MemoryStream(File.ReadAllBytes(file))) : null;
        }
        catch (Exception ex)
        {
            AppLogger.Log($"Logo {file}: {ex.Message}");
            return null;
        }
    }

    internal string? ResolvePath(IGamePlatform platform) =>
        _settings.GetPlatformPathOverride(platform.Id) ?? platform.DetectInstallPath();

    private static string NotFound(IGamePlatform platform) =>
        $"{platform.DisplayName} wurde nicht gefunden. Lege den Pfad zur Programmdatei mit „Pfad wählen\" fest.";

    private void StartPlatform()
    {
        if (SelectedPlatform is not { } platform) return;
        if (platform.LoginMethod == LoginMethod.None)
        {
            _ = SignInAsync(SelectedAccount ?? new Account { Platform = platform.Id });
            return;
        }
        if (ResolvePath(platform) is { } path) platform.StartClient(path);
        else ShowInfo(NotFound(platform));
    }

    private void ChoosePath()
    {
        if (SelectedPlatform is not { } platform) return;
        var file = DialogThreadHelper.RunOnSta(Handle, owner =>
        {
            using var dialog = new OpenFileDialog
            {
                Title = $"{platform.DisplayName}: Programmdatei wählen",
                Filter = "Programme (*.exe)|*.exe"
            };
            return dialog.ShowDialog(owner) == DialogResult.OK ? dialog.FileName : null;
        });
        if (file == null) return;
        _settings.SetPlatformPathOverride(platform.Id, file);
        _status.Text = $"{platform.DisplayName}: {file}";
    }

    private void ClearPath()
    {
        if (SelectedPlatform is not { } platform) return;
        _settings.SetPlatformPathOverride(platform.Id, null);
        _status.Text = $"{platform.DisplayName}: {platform.DetectInstallPath() ?? "nicht gefunden"}";
    }

    private void ChooseLogo()
    {
        if (SelectedPlatform is not { } platform) return;
        if (CustomFilePicker.PickImageFile(this, $"Logo für {platform.DisplayName}") is { } file)
            SetLogo(platform, file);
    }

    /// <summary>
    /// Kopiert das Bild nach PlatformIcons/&lt;id&gt;&lt;ext&gt; neben der Exe, wie es auch die Migration erwartet.
    /// </summary>
    internal void SetLogo(IGamePlatform platform, string file)
    {
        var relative = "PlatformIcons/" + platform.Id + Path.GetExtension(file);
        var target = Path.Combine(Application.StartupPath, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(target)!);
        File.Copy(file, target, overwrite: true);
        _settings.SetPlatformIconPath(platform.Id, relative);
        RefreshPlatforms();
    }

    private void EditStatsTemplate()
    {
        if (SelectedPlatform is not { } platform) return;
        var values = Ask($"Statistik für {platform.DisplayName}",
            ("Adresse mit {name}, {tag}, {region} (leer: keine)", _settings.GetPlatformStatsUrl(platform.Id)));
        if (values != null) _settings.SetPlatformStatsUrl(platform.Id, values[0]);
    }

    private void AskCustomPlatform()
    {
        var values = Ask("Plattform hinzufügen", ("Anzeigename", ""), ("Suchbegriff (Ordner unter Programme)", ""));
        if (values != null && AddCustomPlatform(values[0], values[1]) is { } error) ShowInfo(error);
    }

    /// <summary>Legt eine eigene Plattform an; gibt den Grund zurück, wenn sie abgelehnt wird.</summary>
    internal string? AddCustomPlatform(string displayName, string searchPattern)
    {
        if (string.IsNullOrWhiteSpace(displayName) || string.IsNullOrWhiteSpace(searchPattern))
            return "Anzeigename und Suchbegriff werden beide gebraucht.";
        var number = 1;
        while (_settings.CustomPlatforms.Any(c => string.Equals(c.Id, "custom" + number, StringComparison.OrdinalIgnoreCase)))
            number++;
        var def = new CustomPlatformDefinition
        {
            Id = "custom" + number, DisplayName = displayName.Trim(), SearchPattern = searchPattern.Trim()
        };
        _settings.CustomPlatforms.Add(def);
        _settings.Save();
        Registry.Register(new CustomPlatform(this, _settings, def));
        RefreshPlatforms(def.Id);
        return null;
    }

    private void AskRemovePlatform()
    {
        if (SelectedPlatform is { } platform && Confirm($"{platform.DisplayName} aus der Liste entfernen?"))
            RemovePlatform(platform);
    }

    /// <summary>Eigene Plattformen verlassen die Einstellungen, eingebaute werden als entfernt vermerkt.</summary>
    internal void RemovePlatform(IGamePlatform platform)
    {
        if (_settings.CustomPlatforms.RemoveAll(c => string.Equals(c.Id, platform.Id, StringComparison.OrdinalIgnoreCase)) == 0)
            _settings.RemovedBuiltInPlatformIds.Add(platform.Id);
        Registry.Unregister(platform.Id);
        _settings.Save();
        RefreshPlatforms();
    }

    // ----- Accounts ---------------------------------------------------------

    private void RefreshAccounts()
    {
        _accountList.Items.Clear();
        if (SelectedPlatform is not { } platform) return;
        foreach (var account in _accounts.Where(a => string.Equals(a.Platform, platform.Id, StringComparison.OrdinalIgnoreCase)))
        {
            var session = account.Session.Length > 0 ? "gesichert " + account.SessionCaptured : "";
            _accountList.Items.Add(new ListViewItem(
                new[] { account.Name, account.Tag, account.Region, account.Username, session }) { Tag = account });
        }
    }

    private void AskAccount()
    {
        if (SelectedPlatform is not { } platform) return;
        var labels = new List<string> { "Name" };
        if (platform.UsesTag) labels.Add("Tag");
        if (platform.UsesRegion) labels.Add("Region");
        labels.AddRange(new[] { "Benutzername", "Passwort" });
        var values = Ask($"Account für {platform.DisplayName}", labels.Select(l => (l, "")).ToArray());
        if (values == null) return;
        string Value(string label) => labels.IndexOf(label) is var i and >= 0 ? values[i] : "";
        if (AddAccount(platform, Value("Name"), Value("Tag"), Value("Region"), Value("Benutzername"), Value("Passwort")) is { } error)
            ShowInfo(error);
    }

    /// <summary>Legt einen Account an und speichert sofort; gibt den Grund zurück, wenn er abgelehnt wird.</summary>
    internal string? AddAccount(IGamePlatform platform, string name, string tag, string region, string username, string password)
    {
        if (string.IsNullOrWhiteSpace(name)) return "Bitte einen Namen angeben.";
        _accounts.Add(new Account
        {
            Id = _accounts.Count == 0 ? 1 : _accounts.Max(a => a.Id) + 1,
            Platform = platform.Id,
            Name = name.Trim(),
            Tag = tag.Trim(),
            Region = region.Trim(),
            Username = username.Trim(),
            Password = password,
            Created = DateTime.Now.ToString("yyyy-MM-dd HH:mm")
        });
        AccountStore.Save(_accounts);
        RefreshAccounts();
        return null;
    }

    private void AskDeleteAccount()
    {
        if (SelectedAccount is not { } account || !Confirm($"Account {account.Name} löschen?")) return;
        _accounts.Remove(account);
        AccountStore.Save(_accounts);
        RefreshAccounts();
    }

    private void SaveSession()
    {
        if (SelectedPlatform?.LoginMethod != LoginMethod.Session || SelectedAccount is not { } account)
        {
            ShowInfo("Eine Session lässt sich nur für einen League-of-Legends- oder Valorant-Account speichern.");
            return;
        }
        var outcome = _riot.CaptureSession(account);
        if (outcome.Ok)
        {
            AccountStore.Save(_accounts);
            RefreshAccounts();
        }
        ShowInfo(outcome.Message);
    }

    private void OpenSelectedStats()
    {
        if (SelectedAccount is { } account && OpenStats(account) == null)
            ShowInfo("Für diese Plattform gibt es keine Statistik-Vorlage, oder dem Account fehlt ein Wert, den sie braucht.");
    }

    /// <summary>
    /// Öffnet die Statistikseite des Accounts im Browser über die Windows-Shell; null, wenn keine Adresse entsteht.
    /// </summary>
    internal string? OpenStats(Account account)
    {
        var url = _settings.BuildStatsUrl(account.Platform, account.Name, account.Tag, account.Region);
        if (url == null) return null;
        AppLogger.Log($"Statistik: {url}");
        Process.Start("explorer.exe", url)?.Dispose();
        return url;
    }

    // ----- Anmeldung --------------------------------------------------------

    private async Task SignInAsync(Account account)
    {
        if (Registry.Get(account.Platform) is not { } platform) return;
        if (ResolvePath(platform) is not { } path)
        {
            ShowInfo(NotFound(platform));
            return;
        }

        // The platforms report between their awaits, which resume on this window's thread.
        void ShowStep(int step, int total, string title, string detail)
        {
            _progress.Maximum = Math.Max(total, 1);
            _progress.Value = Math.Min(step, _progress.Maximum);
            _status.Text = $"{title}: {detail}";
        }

        LoginOutcome outcome;
        try
        {
            if (platform.LoginMethod == LoginMethod.None) platform.StartClient(path)?.Dispose();
            outcome = await platform.LoginAsync(new LoginRequest
            {
                Account = account,
                InstallPath = path,
                Session = platform.SessionScope.Length > 0 ? account.Session : null,
                Report = ShowStep,
                Ct = _closing.Token
            });
        }
        catch (OperationCanceledException)
        {
            return;
        }
        catch (Exception ex)
        {
            AppLogger.LogException("SignIn", ex);
            outcome = LoginOutcome.Fail($"{platform.DisplayName} konnte nicht gestartet werden: {ex.Message}");
        }

        _status.Text = outcome.Message;
        ShowInfo(outcome.Message);
        if (outcome.NeedsSessionCapture) _saveSession.Focus();

        var chain = ClipboardChainValues(_settings.ClipboardChain, outcome, account);
        for (var i = 0; i < chain.Count; i++)
        {
            Clipboard.SetText(chain[i]);
            if (i + 1 < chain.Count && MessageBox.Show(this, "Der Benutzername ist in der Zwischenablage. OK kopiert das Passwort.",
                    Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Information) != DialogResult.OK)
                break;
        }
    }

    /// <summary>
    /// Was die Zwischenablage-Kette nacheinander kopiert: nur wenn sie an ist, die Anmeldung den
    /// Account nicht selbst angemeldet hat und er einen Benutzernamen hat, erst diesen, dann das Passwort.
    /// </summary>
    internal static IReadOnlyList<string> ClipboardChainValues(bool enabled, LoginOutcome outcome, Account account) =>
        !enabled || outcome.Ok || account.Username.Length == 0
            ? Array.Empty<string>()
            : new[] { account.Username, account.Password }.Where(v => v.Length > 0).ToArray();

    /// <summary>
    /// Kleiner Eingabedialog, eine Zeile je Feld; null bei Abbrechen.
    /// </summary>
    private string[]? Ask(string title, params (string Label, string Value)[] fields)
    {
        using var form = new Form
        {
            Text = title,
            StartPosition = FormStartPosition.CenterParent,
            FormBorderStyle = FormBorderStyle.FixedDialog,
            MinimizeBox = false,
            MaximizeBox = false,
            ShowInTaskbar = false,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink
        };
        var table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
        var boxes = fields.Select(field =>
        {
            table.Controls.Add(new Label { Text = field.Label, AutoSize = true, Anchor = AnchorStyles.Left });
            var box = new TextBox { Text = field.Value, Width = 320, UseSystemPasswordChar = field.Label == "Passwort" };
            table.Controls.Add(box);
            return box;
        }).ToArray();
        var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
        var cancel = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel };
        table.Controls.Add(ok);
        table.Controls.Add(cancel);
        form.Controls.Add(table);
        form.AcceptButton = ok;
        form.CancelButton = cancel;
        return form.ShowDialog(this) == DialogResult.OK ? boxes.Select(b => b.Text).ToArray() : null;
    }
}
