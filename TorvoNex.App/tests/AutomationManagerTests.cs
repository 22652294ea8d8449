/*
 * Checks AutomationManager, which is built from a folder holding Accounts.json and Automation.json
 * and makes one item per account. With unreadable settings every item is disabled. When
 * UpdateAccount renames an account, its config moves to the new name and is saved, replacing an
 * older entry under that name.
 */
using System.Text.Json;
using TorvoNex.App.Managers;
using TorvoNex.Core.Data;
using Xunit;

public class AutomationManagerTests
{
    [Fact]
    public void EditedAccountKeepsItsAutomationSettingsAcrossSaveAndReload()
    {
        string dir = Directory.CreateTempSubdirectory("tnx-auto").FullName;
        string accounts = Path.Combine(dir, "Accounts.json"), settings = Path.Combine(dir, "Automation.json");
        File.WriteAllText(accounts, JsonSerializer.Serialize(new[] { new AccountInfo { Name = "old" }, new AccountInfo { Name = "other" } }));
        File.WriteAllText(settings, "{ not json");
        // Malformed settings still give each account an item, with automation off.
        Assert.All(new AutomationManager(dir).Items, i => Assert.False(i.Config.IsEnabled));

        // "new" holds settings left by an earlier account of that name; the renamed account's own win.
        File.WriteAllText(settings, """{"Accounts":[{"AccountName":"new","BreakDurationValue":1},{"AccountName":"old","IsEnabled":true,"SessionDurationValue":5}]}""");
        var manager = new AutomationManager(dir);
        manager.UpdateAccount("old", new AccountInfo { Name = "new" });
        Assert.Equal(new[] { "new", "other" }, manager.Items.Select(i => i.Account.Name));

        // A fresh manager built after rewriting Accounts.json reads back what UpdateAccount saved.
        // BreakDurationValue 30 rather than 1 shows the old "new" entry was replaced, since the
        // renamed entry set no break value.
        File.WriteAllText(accounts, JsonSerializer.Serialize(new[] { new AccountInfo { Name = "new" } }));
        var config = new AutomationManager(dir).Items.Single().Config;
        Assert.Equal(("new", true, 5.0, 30.0), (config.AccountName, config.IsEnabled, config.SessionDurationValue, config.BreakDurationValue));
    }
}
