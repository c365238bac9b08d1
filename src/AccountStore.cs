using System.IO;
using System.Text.Json;

namespace Accountmanager;

/// <summary>
/// Die Accounts als JSON in accounts.json neben der Exe, so wie settings.json.
/// </summary>
public static class AccountStore
{
    private static string AccountsPath => Path.Combine(Application.StartupPath, "accounts.json");

    /// <summary>
    /// A missing, unreadable or corrupt file gives an empty list.
    /// </summary>
    public static List<Account> Load()
    {
        if (!File.Exists(AccountsPath)) return new List<Account>();
        try
        {
            return JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(AccountsPath)) ?? new List<Account>();
        }
        catch
        {
            return new List<Account>();
        }
    }

    public static void Save(List<Account> accounts) =>
        File.WriteAllText(AccountsPath, JsonSerializer.Serialize(accounts, new JsonSerializerOptions { WriteIndented = true }));
}
