namespace TorvoNex.Core.Data
{
    /// <summary>
    /// A saved game account (name and password), kept in Accounts.json through ConfigFile.
    /// </summary>
    public class AccountInfo
    {
        public string Name { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
    }
}
