/*
 * Sends a short message to two places: AppConsole at the matching level, prefixed with the
 * category in brackets, and the main window's overlay with the matching InfoBar severity. When
 * there is no main window, only the console entry is written.
 */
using Microsoft.UI.Xaml.Controls;
using TorvoNex.Core.Services;

namespace TorvoNex.App.Services
{
    /// <summary>
    /// Short messages shown over the main window for a few seconds, and written to the log.
    /// </summary>
    public static class LogOverlayService
    {
        public static void InfoMessage(string message, string source, string category)
        {
            AppConsole.Log($"[{category}] {message}", source);
            App.m_mainWindow?.ShowLogOverlay(InfoBarSeverity.Informational, message);
        }

        public static void WarningMessage(string message, string source, string category)
        {
            AppConsole.Warn($"[{category}] {message}", source);
            App.m_mainWindow?.ShowLogOverlay(InfoBarSeverity.Warning, message);
        }

        public static void SuccessMessage(string message, string source, string category)
        {
            AppConsole.Ok($"[{category}] {message}", source);
            App.m_mainWindow?.ShowLogOverlay(InfoBarSeverity.Success, message);
        }
    }
}
