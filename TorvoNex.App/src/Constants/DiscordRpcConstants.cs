namespace TorvoNex.App.Constants
{
    /// <summary>
    /// The Discord application DiscordRpcService presents as. The id is a placeholder until a
    /// Discord application (with the large_logo and small_logo assets) is registered for the app;
    /// until then the service stays off.
    /// </summary>
    public static class DiscordRpcConstants
    {
        public const string ApplicationId = "YOUR_DISCORD_APPLICATION_ID";

        /// <summary>True only for a real application id, which Discord gives as a number.</summary>
        public static bool IsConfigured => ulong.TryParse(ApplicationId, out _);
    }
}
