// Stand-in for the maker's BrinozoBrand library, which can't be had here: only the members that
// RenveVex calls, written from their callers.
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BrinozoBrand
{
    // The window base class; MainWindow uses only Form's own members.
    public class SlimForm : Form { }

    public static class WindowAppearance
    {
        [DllImport("dwmapi.dll")] static extern int DwmSetWindowAttribute(IntPtr window, int attribute, ref int value, int size);
        /// <summary>
        /// Colours the frame through the DWM border (34), caption (35) and caption text (36)
        /// attributes, honoured from Windows 11 on. Without DWM, as under Mono, the window
        /// manager's frame stays.
        /// </summary>
        public static void Frame(Form owner, Color border, Color caption, Color captionText)
        {
            if (!owner.IsHandleCreated || Environment.OSVersion.Platform != PlatformID.Win32NT) return;
            int[] colours = { ColorTranslator.ToWin32(border), ColorTranslator.ToWin32(caption), ColorTranslator.ToWin32(captionText) };
            for (int i = 0; i < 3; i++) DwmSetWindowAttribute(owner.Handle, 34 + i, ref colours[i], 4);
        }
        /// <summary>
        /// A submenu of opacity choices for the owner. The choice is saved beside style.txt unless
        /// testing, and restored when the menu is made; an unknown saved value keeps 100 %.
        /// </summary>
        public static ToolStripMenuItem OpacityMenu(Form owner, string app, bool testing, Action<double> changed)
        {
            var menu = new ToolStripMenuItem("창 투명도");
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), app, "opacity.txt");
            double[] choices = { 1, .9, .8, .7 };
            Action<double, bool> select = (value, save) =>
            {
                owner.Opacity = value;
                foreach (ToolStripMenuItem item in menu.DropDownItems) item.Checked = (double)item.Tag == value;
                if (changed != null) changed(value);
                if (save && !testing) { try { Directory.CreateDirectory(Path.GetDirectoryName(path)); File.WriteAllText(path, value.ToString(CultureInfo.InvariantCulture)); } catch { } }
            };
            foreach (double v in choices) menu.DropDownItems.Add(new ToolStripMenuItem((v * 100) + " %", null, (s, e) => select(v, true)) { Tag = v });
            double saved = 1;
            try { if (!testing && File.Exists(path)) double.TryParse(File.ReadAllText(path), NumberStyles.Float, CultureInfo.InvariantCulture, out saved); } catch { }
            select(Array.IndexOf(choices, saved) >= 0 ? saved : 1, false);
            return menu;
        }
    }
}
