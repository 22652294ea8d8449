namespace TorvoNex.Seafight.Data;

/// <summary>
/// Localization keys (State_*) and their fallback texts (Status_*), grouped by the class that
/// uses them.
/// </summary>
public static class LocalizedStrings
{
    public static class QuestAutomationEntry
    {
        public const string State_Disabled = "QuestAutomation_State_Disabled";
        public const string Status_Disabled = "Devre Dışı";
    }

    public static class QuestManager
    {
        public const string State_MapRoleGiver = "Quests_MapRole_Giver";
        public const string Status_MapRoleGiver = "Görev veren";
        public const string State_MapRoleExecution = "Quests_MapRole_Execution";
        public const string Status_MapRoleExecution = "Görev haritası";
        public const string State_MapRoleTarget = "Quests_MapRole_Target";
        public const string Status_MapRoleTarget = "Hedef";
    }
}
