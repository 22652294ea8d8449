/*
 * Keeps per-account automation settings in JSON and exposes them to the UI as bindable items. The
 * constructor fixes two file paths and calls Load, which reads the global settings and the saved
 * accounts list and builds one item per account. Each item's Config is the same object that sits
 * in Config.Accounts, so an edit made through an item is what Save writes back. UpdateAccount
 * moves an entry to a renamed account and saves at once. Duration unit options and items re-raise
 * property changes so that bound localized text refreshes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using TorvoNex.Core;
using TorvoNex.Core.Data;
using TorvoNex.Core.Services;
using Microsoft.Win32.SafeHandles;

namespace TorvoNex.App.Managers
{
    public class AccountAutomationConfig
    {
        public string AccountName { get; set; } = string.Empty;
        public bool IsEnabled { get; set; }
        public double SessionDurationValue { get; set; } = 2.0;
        /// <summary>
        /// Only the exact string "Hours" counts as hours; every other unit string, including
        /// "Minutes" or a misspelling, is read as minutes.
        /// </summary>
        public string SessionDurationUnit { get; set; } = "Hours";
        public double BreakDurationValue { get; set; } = 30.0;
        public string BreakDurationUnit { get; set; } = "Minutes";
        public bool SafeHavenOnDisconnect { get; set; } = true;
        public bool GoOutFromSafeHaven { get; set; } = true;

        /// <summary>
        /// Computed from the stored value and unit pair and kept out of the file, with a floor. For
        /// example, 0 with "Hours" gives 0.01 h (36 s), 0 with "Minutes" gives 30 s, and 90 with
        /// "Minutes" gives 1 h 30 min.
        /// </summary>
        [JsonIgnore]
        public TimeSpan SessionDuration => SessionDurationUnit == "Hours" 
            ? TimeSpan.FromHours(Math.Max(0.01, SessionDurationValue)) 
            : TimeSpan.FromMinutes(Math.Max(0.5, SessionDurationValue));

        /// <summary>
        /// Uses the same unit rule and floors as SessionDuration, so the defaults of 30 and
        /// "Minutes" give 30 minutes.
        /// </summary>
        [JsonIgnore]
        public TimeSpan BreakDuration => BreakDurationUnit == "Hours"
            ? TimeSpan.FromHours(Math.Max(0.01, BreakDurationValue))
            : TimeSpan.FromMinutes(Math.Max(0.5, BreakDurationValue));
    }

    public class DurationUnitOption : INotifyPropertyChanged
    {
        public string Value { get; set; } = string.Empty;
        public string TextKey { get; set; } = string.Empty;
        public string Fallback { get; set; } = string.Empty;
        
        /// <summary>
        /// Text is looked up again on every read, so raising PropertyChanged for Text is enough to
        /// refresh a bound label.
        /// </summary>
        public string Text => LocalizationManager.GetString(TextKey, Fallback);

        public event PropertyChangedEventHandler? PropertyChanged;

        public DurationUnitOption()
        {
            // The static LanguageChanged event holds only a weak reference, so it does not keep
            // the option alive. langHandler is declared first so that the lambda can refer to
            // itself and unsubscribe.
            var weakSelf = new System.WeakReference<DurationUnitOption>(this);
            EventHandler? langHandler = null;
            langHandler = (s, e) => 
            {
                if (weakSelf.TryGetTarget(out var self))
                {
                    self.PropertyChanged?.Invoke(self, new PropertyChangedEventArgs(nameof(Text)));
                }
                else
                {
                    // Runs once the option has been collected, on the next language change, so
                    // dead handlers are removed lazily.
                    LocalizationManager.LanguageChanged -= langHandler;
                }
            };
            LocalizationManager.LanguageChanged += langHandler;
        }
    }

    public class AutomationGlobalConfig
    {
        /// <summary>
        /// When the file lacks a property, System.Text.Json leaves the initializer value, so a
        /// missing flag stays true.
        /// </summary>
        public bool IsMasterEnabled { get; set; } = true;
        public List<AccountAutomationConfig> Accounts { get; set; } = new();
    }

    public class AccountAutomationItem : INotifyPropertyChanged
    {
        public AccountInfo Account { get; }
        /// <summary>
        /// The manager passes the entry held in AutomationManager.Config.Accounts, so changes to it
        /// are saved with the global settings.
        /// </summary>
        public AccountAutomationConfig Config { get; }

        private string _statusMessage = string.Empty;
        public string StatusMessage
        {
            get => _statusMessage;
            // Notifies only on a real change; setting the same text again raises nothing.
            set { if (_statusMessage != value) { _statusMessage = value; OnPropertyChanged(); } }
        }

        private AutomationStatus _status;
        public AutomationStatus Status
        {
            get => _status;
            set
            {
                if (_status != value)
                {
                    _status = value;
                    OnPropertyChanged();
                    // StatusDisplay, IsActionEnabled and RemainingTimeDisplay are computed from
                    // Status, so bound views need these extra notifications to refresh.
                    OnPropertyChanged(nameof(StatusDisplay));
                    OnPropertyChanged(nameof(IsActionEnabled));
                    OnPropertyChanged(nameof(RemainingTimeDisplay));
                }
            }
        }

        private TimeSpan _remainingTime = TimeSpan.Zero;
        public TimeSpan RemainingTime
        {
            get => _remainingTime;
            set
            {
                if (_remainingTime != value)
                {
                    _remainingTime = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(RemainingTimeDisplay));
                }
            }
        }

        /// <summary>
        /// Neither setter raises a notification. A bound view picks up a new TargetSafeHaven only
        /// when Status, RemainingTime or UpdateLocalization raises RemainingTimeDisplay.
        /// </summary>
        private DateTime? _stateStartTime = null;
        public DateTime? StateStartTime
        {
            get => _stateStartTime;
            set => _stateStartTime = value;
        }

        private string? _targetSafeHaven = null;
        public string? TargetSafeHaven
        {
            get => _targetSafeHaven;
            set => _targetSafeHaven = value;
        }

        /// <summary>
        /// False only while heading to a safe haven or logging in. Disabled, running and resting
        /// all allow actions.
        /// </summary>
        public bool IsActionEnabled => Status != AutomationStatus.HeadingToSafeHaven && 
                                       Status != AutomationStatus.LoggingIn;

        public string StatusDisplay
        {
            // Disabled and any value not listed fall to the default arm.
            get => Status switch
            {
                AutomationStatus.OnlineRunning => LocalizationManager.GetString("Automation_Status_Online", "Çevrimiçi / Çalışıyor"),
                AutomationStatus.HeadingToSafeHaven => LocalizationManager.GetString("Automation_Status_HeadingSH", "Güvenli Limana Gidiyor"),
                AutomationStatus.OfflineResting => LocalizationManager.GetString("Automation_Status_Resting", "Mola / Dinleniyor"),
                AutomationStatus.LoggingIn => LocalizationManager.GetString("Automation_Status_LoggingIn", "Giriş Yapılıyor..."),
                _ => LocalizationManager.GetString("Automation_Status_Disabled", "Devre Dışı")
            };
        }

        public string RemainingTimeDisplay
        {
            get
            {
                // The checks run in order: a disabled config wins over any status, and the two
                // transitional statuses show text rather than a time.
                if (!Config.IsEnabled) return "--:--";
                if (Status == AutomationStatus.HeadingToSafeHaven)
                {
                    return string.IsNullOrWhiteSpace(_targetSafeHaven) ? LocalizationManager.GetString("Automation_Navigating", "Yolculukta") : _targetSafeHaven ?? "";
                }
                if (Status == AutomationStatus.LoggingIn) return LocalizationManager.GetString("Automation_Starting", "Başlatılıyor...");

                // A zero or negative remaining time shows as "00:00".
                if (RemainingTime <= TimeSpan.Zero)
                    return "00:00";
                    
                // Hours come from TotalHours cast to int, while minutes and seconds are
                // components. With the fallback labels, 1 h 2 min 5 s gives "1sa 02dk 05sn", 25 h
                // gives "25sa 00dk 00sn", and 59 min 59 s takes the shorter form, "59dk 59sn".
                if (RemainingTime.TotalHours >= 1)
                    return $"{(int)RemainingTime.TotalHours}{LocalizationManager.GetString("Common_HourShort", "sa")} {RemainingTime.Minutes:D2}{LocalizationManager.GetString("Common_MinuteShort", "dk")} {RemainingTime.Seconds:D2}{LocalizationManager.GetString("Common_SecondShort", "sn")}";
                return $"{RemainingTime.Minutes:D2}{LocalizationManager.GetString("Common_MinuteShort", "dk")} {RemainingTime.Seconds:D2}{LocalizationManager.GetString("Common_SecondShort", "sn")}";
            }
        }

        // Localization properties for UI bindings
        public string SafeHavenToggleHeader => LocalizationManager.GetString("Automation_SafeHavenOnDisconnect", "Çıkışta Güvenli Limana Git");
        public string ExitSafeHavenToggleHeader => LocalizationManager.GetString("Automation_GoOutFromSafeHaven", "Güvenli Limandan Çık");

        public string SessionDurationHeader => LocalizationManager.GetString("Automation_SessionDuration", "Çalışma Süresi (Çıkışa kadar):");
        public string BreakDurationHeader => LocalizationManager.GetString("Automation_BreakDuration", "Mola Süresi (Tekrar girişe kadar):");
        public string DisconnectBtnText => LocalizationManager.GetString("Automation_DisconnectBtn", "Güvenli Limana Git & Kapat");
        public string LogInBtnText => LocalizationManager.GetString("Automation_LogInBtn", "Şimdi Giriş Yap");
        public string OnContentText => LocalizationManager.GetString("Common_On", "Açık");
        public string OffContentText => LocalizationManager.GetString("Common_Off", "Kapalı");

        /// <summary>
        /// The item does not subscribe to language changes itself, so its owner must call this
        /// after a change. Each localized getter reads afresh, and notifying is the whole refresh.
        /// </summary>
        public void UpdateLocalization()
        {
            OnPropertyChanged(nameof(SafeHavenToggleHeader));
            OnPropertyChanged(nameof(ExitSafeHavenToggleHeader));
            OnPropertyChanged(nameof(SessionDurationHeader));
            OnPropertyChanged(nameof(BreakDurationHeader));
            OnPropertyChanged(nameof(DisconnectBtnText));
            OnPropertyChanged(nameof(LogInBtnText));
            OnPropertyChanged(nameof(OnContentText));
            OnPropertyChanged(nameof(OffContentText));
            OnPropertyChanged(nameof(StatusDisplay));
            OnPropertyChanged(nameof(RemainingTimeDisplay));
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the property name when this is called bare from a setter.
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public AccountAutomationItem(AccountInfo account, AccountAutomationConfig config)
        {
            Account = account;
            Config = config;
        }
    }

    public enum AutomationStatus
    {
        Disabled,
        OnlineRunning,
        HeadingToSafeHaven,
        OfflineResting,
        LoggingIn
    }

    /// <summary>
    /// The account automation settings: AutomationGlobalConfig, kept in Automation.json beside
    /// Accounts.json through ConfigFile, and one AccountAutomationItem per saved account. It only
    /// stores the settings; nothing runs their session/break cycle.
    /// </summary>
    public class AutomationManager
    {
        private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };
        private static AutomationManager? _instance;

        /// <summary>
        /// Created on first access under ApplicationData\TorvoNex\Configs. Because the constructor
        /// calls Load, that first access reads both files.
        /// </summary>
        public static AutomationManager Instance => _instance ??= new AutomationManager(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TorvoNex", "Configs"));

        private readonly string _configPath, _accountsPath;

        /// <summary>
        /// Load replaces this object together with Items, so the items always point into the
        /// current Config.
        /// </summary>
        public AutomationGlobalConfig Config { get; private set; } = new();

        public ObservableCollection<AccountAutomationItem> Items { get; } = new();

        /// <param name="configDirectory">The folder holding Accounts.json; Automation.json is kept there too.</param>
        public AutomationManager(string configDirectory)
        {
            _configPath = Path.Combine(configDirectory, "Automation.json");
            _accountsPath = Path.Combine(configDirectory, "Accounts.json");
            Load();
        }

        /// <summary>Reads the settings (defaults when missing or unreadable) and builds an item per saved account.</summary>
        public void Load()
        {
            // Read returns null for a missing or unreadable file, and a file holding JSON null
            // also deserializes to null. All of these give defaults.
            Config = Read<AutomationGlobalConfig>(_configPath) ?? new AutomationGlobalConfig();
            // Clearing first lets Load run again without duplicating items.
            Items.Clear();
            // Accounts without an entry get one added in memory only; it reaches disk on the next
            // Save. Entries for accounts missing from Accounts.json are kept and saved again. Two
            // accounts with the same name share one entry.
            foreach (AccountInfo account in Read<List<AccountInfo>>(_accountsPath) ?? new List<AccountInfo>())
                Items.Add(new AccountAutomationItem(account, ConfigOf(account.Name)));
        }

        /// <summary>
        /// Writes only the automation settings, never Accounts.json. A failure is logged and
        /// reported as false.
        /// </summary>
        public bool Save()
        {
            try
            {
                ConfigFile.WriteAllText(_configPath, JsonSerializer.Serialize(Config, JsonOptions));
                return true;
            }
            catch (Exception ex)
            {
                AppConsole.Warn(ex, $"Automation settings could not be saved: {ex.Message}", "AUTOMATION");
                return false;
            }
        }

        /// <summary>
        /// An edited account keeps its automation settings under its new name (an entry left under
        /// that name by an earlier account gives way), and its item is rebuilt around the new
        /// account, since the item's Account cannot be replaced. Saved at once.
        /// </summary>
        public void UpdateAccount(string oldName, AccountInfo account)
        {
            // ConfigOf creates an entry if oldName had none. RemoveAll compares by reference so
            // that this entry survives. For example, renaming "A" to "B" while a stale "B" entry
            // exists drops the stale one and relabels A's entry as "B".
            AccountAutomationConfig config = ConfigOf(oldName);
            Config.Accounts.RemoveAll(c => c != config && c.AccountName == account.Name);
            config.AccountName = account.Name;
            var item = new AccountAutomationItem(account, config);
            // ToList gives FindIndex, which ObservableCollection lacks, and the search matches the
            // first item under the old name. Assigning through the indexer raises a Replace
            // change. If no item has that name, the new item is appended.
            int index = Items.ToList().FindIndex(i => i.Account.Name == oldName);
            if (index >= 0) Items[index] = item;
            else Items.Add(item);
            // The result is ignored, so a failed write is only logged.
            Save();
        }

        private AccountAutomationConfig ConfigOf(string accountName)
        {
            // Names match exactly and case-sensitively. A new entry is added to Config.Accounts,
            // so the item and the saved file share it.
            AccountAutomationConfig? config = Config.Accounts.FirstOrDefault(c => c.AccountName == accountName);
            if (config == null)
            {
                config = new AccountAutomationConfig { AccountName = accountName };
                Config.Accounts.Add(config);
            }
            return config;
        }

        private static T? Read<T>(string path) where T : class
        {
            // A missing file is normal and returns null without logging.
            if (!File.Exists(path)) return null;
            try
            {
                // Both IO and JSON exceptions are caught here, logged, and turned into null, so
                // callers fall back to defaults.
                return JsonSerializer.Deserialize<T>(ConfigFile.ReadAllText(path));
            }
            catch (Exception ex)
            {
                AppConsole.Warn(ex, $"Unreadable file, using defaults: {path}", "AUTOMATION");
                return null;
            }
        }
    }
}
