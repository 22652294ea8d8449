using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;

namespace TorvoNex.App.Managers
{
    public static class WindowManager
    {
        /// <summary>Centres the window on the work area of the display it is on.</summary>
        public static void Center(Window window)
        {
            var appWindow = window.AppWindow;
            var area = DisplayArea.GetFromWindowId(appWindow.Id, DisplayAreaFallback.Nearest);
            if (area == null) return;
            var work = area.WorkArea;
            appWindow.Move(new Windows.Graphics.PointInt32(
                work.X + (work.Width - appWindow.Size.Width) / 2,
                work.Y + (work.Height - appWindow.Size.Height) / 2));
        }
    }
}
