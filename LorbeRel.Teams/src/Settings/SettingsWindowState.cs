/*
 * Holds a window's maximized flag, size and location, defaulting to 580 by 390 at (50, 50).
 */
using System.Windows;

namespace LorbeRel.Teams.Settings
{
    public class SettingsWindowState
    {
        public bool IsMaximized { get; set; }
        public Size Size { get; set; } = new Size(580, 390);
        public Point Location { get; set; } = new Point(50, 50);
    }
}
