using Serilog;
using Serilog.Core;

namespace TorvoNex.Core.Services
{
    /// <summary>
    /// Process-wide log facade every part writes through. Writes to Serilog with the level and the
    /// caller's source tag; callable from any thread and never throws.
    /// </summary>
    public static class AppConsole
    {
        private static readonly Logger Logger = new LoggerConfiguration()
            .MinimumLevel.Debug()
            .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] [{Source}] {Message:l}{NewLine}{Exception}")
            .CreateLogger();

        public static void Log(string message, string source) => Write(Serilog.Events.LogEventLevel.Information, null, message, source);
        public static void Ok(string message, string source) => Write(Serilog.Events.LogEventLevel.Information, null, "OK: " + message, source);
        public static void Warn(string message, string source) => Write(Serilog.Events.LogEventLevel.Warning, null, message, source);
        public static void Warn(Exception ex, string message, string source) => Write(Serilog.Events.LogEventLevel.Warning, ex, message, source);
        public static void Error(string message, string source) => Write(Serilog.Events.LogEventLevel.Error, null, message, source);
        public static void Error(Exception ex, string message, string source) => Write(Serilog.Events.LogEventLevel.Error, ex, message, source);

        private static void Write(Serilog.Events.LogEventLevel level, Exception? ex, string message, string source)
        {
            try
            {
                Logger.ForContext("Source", source).Write(level, ex, "{Text:l}", message);
            }
            catch
            {
                // Logging must never break the caller.
            }
        }
    }
}
