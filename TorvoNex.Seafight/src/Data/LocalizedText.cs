namespace TorvoNex.Seafight.Data;

/// <summary>
/// A localization key with the text to show when the key has no translation. ToString gives the
/// fallback text.
/// </summary>
public readonly record struct LocalizedText(string Key, string Fallback)
{
    public override string ToString() => Fallback;
}
