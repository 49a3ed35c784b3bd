/*
 * A button that opens a menu with one item per theme plus an opacity item, and applies the chosen
 * theme to its owner form and all nested controls. SelectStyle clamps the index, recolours,
 * updates the menu checks, notifies the callback and saves the index to a style file under local
 * application data. Restore reads that file back, and testing mode skips both the read and the
 * write.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using BrinozoBrand;

namespace RenveVex
{
    // 스타일 메뉴를 여는 버튼으로, 고른 스타일을 창 전체에 적용하고 저장합니다.
    sealed class StylePicker : Button
    {
        readonly Form owner; readonly string path; readonly bool testing; readonly Action<Theme> changed; readonly ContextMenuStrip menu = new ContextMenuStrip();
        public int SelectedIndex { get; private set; }
        public StylePicker(Form owner, string app, bool testing, Action<Theme> changed)
        {
            this.owner = owner; this.testing = testing; this.changed = changed;
            path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), app, "style.txt");
            Width = 158; Height = 36; FlatStyle = FlatStyle.Flat; AccessibleName = "스타일 선택"; Margin = new Padding(8, 0, 0, 0);
            for (int i = 0; i < Theme.All.Length; i++) { int n = i; menu.Items.Add(Theme.All[i].Name, null, (s, e) => SelectStyle(n)); }
            menu.Items.Add(WindowAppearance.OpacityMenu(owner, app, testing, null));
            // Re-applies the current theme once the owner's window handle exists, so the frame
            // colours are set again at that point.
            owner.HandleCreated += (s, e) => SelectStyle(SelectedIndex);
            Click += (s, e) => menu.Show(this, new Point(0, Height));
        }
        /// <summary>
        /// A missing, unreadable or non-numeric file leaves n at 0, so the first theme is used.
        /// </summary>
        public void Restore() { int n = 0; try { if (!testing && File.Exists(path)) int.TryParse(File.ReadAllText(path), out n); } catch { } SelectStyle(n); }
        public void SelectStyle(int n)
        {
            // Out-of-range indexes are clamped: with four themes, a stored 9 selects index 3 and
            // -2 selects 0.
            SelectedIndex = Math.Max(0, Math.Min(Theme.All.Length - 1, n));
            Theme t = Theme.All[SelectedIndex];
            owner.BackColor = t.Background; WindowAppearance.Frame(owner, t.Border, t.Caption, t.CaptionText); Recolour(owner, t); Text = "스타일 · " + t.Name + " ▾";
            menu.BackColor = t.Surface; menu.ForeColor = t.Text; foreach (ToolStripMenuItem item in menu.Items) item.Checked = item.Text == t.Name;
            if (changed != null) changed(t);
            // Errors while saving are ignored, so the theme still applies.
            if (!testing) { try { Directory.CreateDirectory(Path.GetDirectoryName(path)); File.WriteAllText(path, SelectedIndex.ToString()); } catch { } }
            owner.Invalidate(true);
        }
        static void Recolour(Control parent, Theme t)
        {
            foreach (Control c in parent.Controls)
            {
                // Controls carrying this tag are skipped together with their children.
                if (Equals(c.Tag, "brinozo.chrome")) continue;
                // Input controls, buttons, picture boxes and the promo panel get the surface
                // colour; everything else gets the background colour.
                c.BackColor = c is TextBox || c is ListBox || c is ListView || c is ComboBox || c is NumericUpDown || c is PictureBox || c is Button || c is PromoPanel ? t.Surface : t.Background;
                c.ForeColor = c is Label && c.Font.Bold ? t.Accent : t.Text;
                if (c is Button b) b.FlatAppearance.BorderColor = t.Border;
                Recolour(c, t);
            }
        }
        protected override void Dispose(bool disposing) { if (disposing) menu.Dispose(); base.Dispose(disposing); }
    }
}
