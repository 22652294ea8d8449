namespace TorvoNex.Seafight.Stubs;

/// <summary>
/// The parts of an automated captain's name, as TranslationManager builds it.
/// </summary>
public class AutomatedCaptainInfoStub
{
    public string gender { get; set; } = string.Empty;
    public string baseType { get; set; } = string.Empty;
    public string name { get; set; } = string.Empty;
    public string middleName { get; set; } = string.Empty;
    public long captainId { get; set; }
}
