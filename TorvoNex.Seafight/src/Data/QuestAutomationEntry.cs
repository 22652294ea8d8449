/*
 * Holds one quest automation setting as a bindable object. Each setter stores a changed value and
 * raises PropertyChanged, and assigning the value already held stays silent. The quest, map, NPC,
 * preset and daily/enabled values are saved through System.Text.Json. The legacy TargetMap and
 * ExecutionMap string properties let older saved data that stored map names be read into the
 * numeric map IDs. Progress fields marked JsonIgnore are runtime-only, so after loading they fall
 * back to their initializers: no completion time, the default state and a disabled status.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace TorvoNex.Seafight.Data;

public class QuestAutomationEntry : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    public string Id
    {
        get => _id;
        set
        {
            // The equality check means listeners hear only real changes. Rewriting the same value
            // raises no event.
            if (_id == value)
                return;

            _id = value;
            OnPropertyChanged();
        }
    }

    public short QuestId
    {
        get => _questId;
        set
        {
            if (_questId == value)
                return;

            _questId = value;
            OnPropertyChanged();
        }
    }

    public string QuestName
    {
        get => _questName;
        set
        {
            if (_questName == value)
                return;

            _questName = value;
            OnPropertyChanged();
        }
    }

    public short TargetMapId
    {
        get => _targetMapId;
        set
        {
            if (_targetMapId == value)
                return;

            _targetMapId = value;
            OnPropertyChanged();
            // IsDivineHavenTargetMap reads _targetMapId in Manual mode, so a map change must also
            // refresh that derived flag for bound views.
            OnPropertyChanged(nameof(IsDivineHavenTargetMap));
        }
    }

    public short? ExecutionMapId
    {
        get => _executionMapId;
        set
        {
            if (_executionMapId == value)
                return;

            _executionMapId = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Write-only in practice: the getter always returns null and WhenWritingNull drops it when
    /// saving, so this name is only used when reading JSON that has a TargetMap string. A name that
    /// GetStaticMapCell does not resolve leaves TargetMapId unchanged, and null is looked up as an
    /// empty string.
    /// </summary>
    [JsonPropertyName("TargetMap")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? LegacyTargetMap
    {
        set
        {
            var mapCell = WorldMapDefinitions.GetStaticMapCell(value ?? string.Empty);
            if (mapCell != null)
                TargetMapId = mapCell.mapId;
        }

        get => null;
    }

    /// <summary>
    /// Same legacy path for ExecutionMap. A resolved name sets ExecutionMapId, and an unresolved
    /// one keeps whatever value it already had.
    /// </summary>
    [JsonPropertyName("ExecutionMap")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? LegacyExecutionMap
    {
        set
        {
            var mapCell = WorldMapDefinitions.GetStaticMapCell(value ?? string.Empty);
            if (mapCell != null)
                ExecutionMapId = mapCell.mapId;
        }

        get => null;
    }

    public QuestGiverMapMode GiverMapMode
    {
        get => _giverMapMode;
        set
        {
            if (_giverMapMode == value)
                return;

            _giverMapMode = value;
            OnPropertyChanged();
            // Both derived flags depend on the mode, so each gets its own notification.
            OnPropertyChanged(nameof(IsAutoFindTargetMap));
            OnPropertyChanged(nameof(IsDivineHavenTargetMap));
        }
    }

    [JsonIgnore]
    public bool IsAutoFindTargetMap
    {
        get => _giverMapMode == QuestGiverMapMode.AutoFind;
    }

    [JsonIgnore]
    public bool IsDivineHavenTargetMap
    {
        // DivineHaven mode is true whatever the map. Manual mode defers to the chosen map, so
        // Manual with a Divine Haven map ID is true. AutoFind and any other mode give false.
        get => _giverMapMode == QuestGiverMapMode.DivineHaven
            || (_giverMapMode == QuestGiverMapMode.Manual && WorldMapDefinitions.IsDivineHaven(_targetMapId));
    }

    public short TargetNpcId
    {
        get => _targetNpcId;
        set
        {
            if (_targetNpcId == value)
                return;

            _targetNpcId = value;
            OnPropertyChanged();
        }
    }

    public string TargetNpcName
    {
        get => _targetNpcName;
        set
        {
            if (_targetNpcName == value)
                return;

            _targetNpcName = value;
            OnPropertyChanged();
        }
    }

    public long? PresetId
    {
        get => _presetId;
        set
        {
            if (_presetId == value)
                return;

            _presetId = value;
            OnPropertyChanged();
        }
    }

    public bool IsDaily
    {
        get => _isDaily;
        set
        {
            if (_isDaily == value)
                return;

            _isDaily = value;
            OnPropertyChanged();
        }
    }

    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            if (_isEnabled == value)
                return;

            _isEnabled = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Runtime-only state: this property and the next three are not saved, so each load restarts
    /// them from the field initializers.
    /// </summary>
    [JsonIgnore]
    public DateTime? LastCompletedTime
    {
        get => _lastCompletedTime;
        set
        {
            if (_lastCompletedTime == value)
                return;

            _lastCompletedTime = value;
            OnPropertyChanged();
        }
    }

    [JsonIgnore]
    public QuestAutomationState State
    {
        get => _state;
        set
        {
            if (_state == value)
                return;

            _state = value;
            OnPropertyChanged();
        }
    }

    [JsonIgnore]
    public string StatusDescription
    {
        get => _statusDescription;
        set
        {
            if (_statusDescription == value)
                return;

            _statusDescription = value;
            OnPropertyChanged();
        }
    }

    [JsonIgnore]
    public LocalizedText Status
    {
        get => _status;
        // There is no equality check here, so every assignment notifies. The text is then copied
        // into StatusDescription, which notifies again only if the string differs. Set Status
        // rather than StatusDescription to keep the two in step.
        set
        {
            _status = value;
            OnPropertyChanged();

            StatusDescription = value.ToString();
        }
    }

    /// <summary>
    /// CallerMemberName supplies the calling property's name, so plain setters pass nothing, while
    /// derived properties need an explicit nameof.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    private short _questId;
    private short _targetMapId;
    private short? _executionMapId;
    private QuestGiverMapMode _giverMapMode;
    private short _targetNpcId;
    private long? _presetId;
    private DateTime? _lastCompletedTime;
    private QuestAutomationState _state;
    /// <summary>
    /// Each new instance gets a fresh GUID string as its Id, and a stored Id replaces it on load.
    /// </summary>
    private string _id = Guid.NewGuid().ToString();
    private string _questName = string.Empty;
    private string _targetNpcName = string.Empty;
    private bool _isDaily = true;
    private bool _isEnabled = true;
    /// <summary>
    /// Both status fields start at the disabled text. They are set directly here because field
    /// initializers bypass the Status setter.
    /// </summary>
    private string _statusDescription = LocalizedStrings.QuestAutomationEntry.Status_Disabled;
    private LocalizedText _status = new(LocalizedStrings.QuestAutomationEntry.State_Disabled, LocalizedStrings.QuestAutomationEntry.Status_Disabled);
}
