using System.Collections.Concurrent;

namespace TorvoNex.Seafight.Enums;

public static class AmsAttributeTypesExtensions
{
    /// <summary>
    /// Translated name of an attribute. The enum name is looked up as a key as it is, then with
    /// "seafight." in front (the order TranslationManager.ResolveValue uses); a missing or blank
    /// entry gives the enum name.
    /// </summary>
    public static string ToFriendlyName(this AmsAttributeTypes attribute, ConcurrentDictionary<string, string> translations)
    {
        string name = attribute.ToString();
        if (translations != null)
        {
            if (translations.TryGetValue(name, out var text) && !string.IsNullOrWhiteSpace(text))
                return text;
            if (translations.TryGetValue("seafight." + name, out text) && !string.IsNullOrWhiteSpace(text))
                return text;
        }

        return name;
    }

    /// <summary>A value as the stats tab shows it: whole numbers with group separators, others to two decimals.</summary>
    public static string FormatValue(this AmsAttributeTypes attribute, double value)
        => value == Math.Floor(value) ? value.ToString("N0") : value.ToString("N2");
}
