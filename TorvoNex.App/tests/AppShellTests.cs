/*
 * Tests for the settings and localization managers, both static, so their state carries from one
 * test to the next. The settings test deletes the file, checks the defaults, changes Current, then
 * saves and reloads it, and finally corrupts the file to show that Load falls back to defaults.
 * The localization test counts LanguageChanged events to show that a repeated SetLanguage raises
 * nothing and that an unknown code resolves to tr-TR.
 */
using TorvoNex.App.Managers;
using Xunit;

public class SettingsManagerTests
{
    [Fact]
    public void LoadGivesDefaultsThenSavedValuesRoundTrip()
    {
        // Deleting the file first makes Load start from defaults whatever an earlier run left
        // behind.
        File.Delete(SettingsManager.FilePath);
        SettingsManager.Load();
        var s = SettingsManager.Current;
        Assert.Equal(("tr-TR", 0, 0, "Ask", 1000), (s.Language, s.ThemeIndex, s.BackdropIndex, s.MinimizeBehavior, s.MaxPackets));
        Assert.True(s.HideClientProcessAtStart && s.AutoLoginEnabled && !s.RememberMe && !s.DiscordRpcEnabled && !s.PacketSnifferEnabled);

        s.Language = "en-US"; s.ThemeIndex = 2; s.RememberMe = true; s.SavedUsername = "bob"; s.MaxPackets = 5000; s.DevToolsEnabled = true;
        SettingsManager.Save();
        SettingsManager.Load();
        s = SettingsManager.Current;
        Assert.Equal(("en-US", 2, true, "bob", 5000, true), (s.Language, s.ThemeIndex, s.RememberMe, s.SavedUsername, s.MaxPackets, s.DevToolsEnabled));

        // Malformed JSON does not throw; Load falls back to defaults, so MaxPackets reads 1000
        // again rather than the saved 5000.
        File.WriteAllText(SettingsManager.FilePath, "{ not json");
        SettingsManager.Load();
        Assert.Equal(1000, SettingsManager.Current.MaxPackets);
        File.Delete(SettingsManager.FilePath);
    }
}

public class LocalizationManagerTests
{
    [Fact]
    public void LookupFallsBackAndLanguageSwitchRaisesChange()
    {
        int changes = 0;
        // The handler stays attached to the static event, so the count covers only the calls made
        // after this line.
        LocalizationManager.LanguageChanged += (s, e) => changes++;

        LocalizationManager.SetLanguage("en-US");
        Assert.Equal("Log In", LocalizationManager.GetString("Login_Button", "Giriş Yap"));
        Assert.Equal("yedek", LocalizationManager.GetString("No_Such_Key", "yedek"));
        Assert.Equal("An account named 'x' already exists.", LocalizationManager.Format("Dialog_AccountAlreadyExistsErr", "x"));
        LocalizationManager.SetLanguage("en-US");
        // Only one of the two en-US calls raised the event, so setting the language already in use
        // raises none.
        Assert.Equal(1, changes);

        // An unknown code takes the first language, Turkish: its inline fallbacks, and its file for Format.
        LocalizationManager.SetLanguage("xx-XX");
        // The count reaching 2 shows that falling back to tr-TR counts as a change.
        Assert.Equal(("tr-TR", 2), (LocalizationManager.CurrentLanguage, changes));
        Assert.Equal("Giriş Yap", LocalizationManager.GetString("Login_Button", "Giriş Yap"));
        Assert.Equal("'x' adında bir hesap zaten var.", LocalizationManager.Format("Dialog_AccountAlreadyExistsErr", "x"));
    }
}
