/*
 * Docks a fixed-width strip on the right edge that holds a download link above a row of two
 * product links, and drives a periodic shimmer on the product links. A Stopwatch and a WinForms
 * Timer in the panel compute a shared phase in milliseconds, and SetPhase pushes it into both
 * PromoLink controls. Each link paints itself from that phase: it first sweeps a slanted highlight
 * through its glyphs, then briefly fades the text. OnLayout gives the links a shimmer width and
 * offset so the two sweeps line up as one band across the panel.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace RenveVex
{
    // 무료다운 링크와 모니터·TV 제품 링크를 오른쪽에 모아 두고 주기적으로 반짝이게 하는 패널입니다.
    sealed class PromoPanel : Panel
    {
        public readonly LinkLabel DownloadLink = new LinkLabel { Text = "최신버전 무료다운", TextAlign = ContentAlignment.MiddleRight, LinkColor = Color.FromArgb(37, 99, 235), ActiveLinkColor = Color.FromArgb(25, 70, 170), Font = new Font("맑은 고딕", 10, FontStyle.Bold), Cursor = Cursors.Hand, TabStop = true };
        readonly Timer timer = new Timer();
        /// <summary>
        /// Measures time since the panel last became visible; the timer only decides when to sample
        /// it.
        /// </summary>
        readonly Stopwatch clock = new Stopwatch();
        public readonly PromoLink MonitorLink = new PromoLink("모니터", "https://brinozo.tv/products?category=%EB%AA%A8%EB%8B%88%ED%84%B0");
        public readonly PromoLink TvLink = new PromoLink("TV", "https://brinozo.tv/products?category=TV");
        public PromoPanel()
        {
            Dock = DockStyle.Right; Width = 334; Padding = new Padding(8, 0, 14, 0); Tag = "ribbon"; DoubleBuffered = true;
            Controls.Add(TvLink); Controls.Add(MonitorLink); Controls.Add(DownloadLink);
            DownloadLink.AccessibleName = DownloadLink.Text;
            // UseShellExecute hands the address to the shell so the default browser opens it; any
            // failure is caught and the address is shown in a message box instead.
            DownloadLink.LinkClicked += (s, e) => { try { Process.Start(new ProcessStartInfo("https://brinozo.tv/downloads") { UseShellExecute = true }); } catch { MessageBox.Show(FindForm(), "브라우저에서 링크를 열지 못했습니다. https://brinozo.tv/downloads"); } };
            timer.Interval = 10000;
            // Each cycle is 10 s long and only its first 1.5 s is animated, with the first cycle
            // skipped. A tick at 10020 ms gives c = 20, so phase 20 is set and the next tick comes
            // in 33 ms. Once c reaches, say, 1510, phase returns to -1 and the timer waits 10000 -
            // 1510 = 8490 ms. Math.Max keeps the interval at least 1, since a Timer rejects zero.
            timer.Tick += (s, e) => { int c = (int)(clock.ElapsedMilliseconds % 10000); bool shimmer = clock.ElapsedMilliseconds >= 10000 && c < 1500; SetPhase(shimmer ? c : -1); timer.Interval = shimmer ? 33 : Math.Max(1, 10000 - c); };
        }
        /// <summary>
        /// Both links share one phase: -1 means idle, 0 to 1049 the sweep, and 1050 to 1499 the
        /// fade. Each link is invalidated so it repaints with the new phase.
        /// </summary>
        internal void SetPhase(int milliseconds) { MonitorLink.Phase = TvLink.Phase = milliseconds; MonitorLink.Invalidate(); TvLink.Invalidate(); }
        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            // With the default width of 334 and horizontal padding of 22, the row is 300 wide: 165
            // for the monitor link, a 12 px gap, and 135 for the TV link. Row height is at most
            // 28, and the floor of 30 keeps the row from collapsing on a very narrow panel.
            int width = Math.Max(30, ClientSize.Width - Padding.Horizontal - 12), monitor = (int)(width * 0.55f), rowH = Math.Min(28, ClientSize.Height);
            // Places the product row a little below centre and at least 28 px down, so the 27 px
            // download link fits above it at y - 30.
            int y = Math.Max(28, (ClientSize.Height - rowH) / 2 + 13);
            DownloadLink.Bounds = new Rectangle(Padding.Left, Math.Max(0, y - 30), ClientSize.Width - Padding.Horizontal, 27);
            MonitorLink.Bounds = new Rectangle(Padding.Left, y, monitor, rowH); TvLink.Bounds = new Rectangle(MonitorLink.Right + 12, y, width - monitor, rowH);
            // The shimmer width is the whole panel and each offset is the link's left edge, so
            // PromoLink can convert a panel-wide sweep position into its own coordinates.
            MonitorLink.ShimmerWidth = TvLink.ShimmerWidth = ClientSize.Width; MonitorLink.ShimmerOffset = MonitorLink.Left; TvLink.ShimmerOffset = TvLink.Left; Invalidate();
        }
        /// <summary>
        /// Draws a 2 px grey dot in the 12 px gap between the two links, vertically centred on the
        /// row.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e) { base.OnPaint(e); e.Graphics.SmoothingMode = SmoothingMode.AntiAlias; using (Brush b = new SolidBrush(Color.FromArgb(180, 187, 197))) e.Graphics.FillEllipse(b, MonitorLink.Right + 5, MonitorLink.Top + MonitorLink.Height / 2f - 1, 2, 2); }
        /// <summary>
        /// Restarting the clock on show means the first shimmer starts 10 s later. Hiding stops
        /// both the timer and the clock and resets the links to idle, so no frozen highlight
        /// remains.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e) { base.OnVisibleChanged(e); if (Visible) { clock.Restart(); timer.Interval = 10000; timer.Start(); } else { timer.Stop(); clock.Stop(); SetPhase(-1); } }
        protected override void Dispose(bool disposing) { if (disposing) timer.Dispose(); base.Dispose(disposing); }
    }

    // 아이콘·제품명·문구를 가운데 정렬하되 겹치지 않도록 순차 배치합니다.
    sealed class PromoLink : Control
    {
        /// <summary>
        /// product holds the category; it picks the emoji and is drawn in bold. ShimmerWidth and
        /// ShimmerOffset are set by the panel's layout.
        /// </summary>
        readonly string product; public readonly string Destination; public float ShimmerWidth, ShimmerOffset;
        bool hover;
        public int Phase = -1;
        public PromoLink(string category, string destination)
        {
            product = category;
            Destination = destination;
            // The visible Text and accessible name include a variation selector after the monitor
            // emoji, while painting draws its parts separately from product.
            Text = (category == "TV" ? "📺 " : "🖥\uFE0F ") + category + " 살땐 이노스"; AccessibleName = Text; AccessibleRole = AccessibleRole.Link; TabStop = true;
            // UserPaint with double buffering means OnPaint draws everything, including the
            // background.
            Cursor = Cursors.Hand; SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }
        protected override void OnMouseEnter(EventArgs e) { hover = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { hover = false; Invalidate(); base.OnMouseLeave(e); }
        protected override void OnGotFocus(EventArgs e) { Invalidate(); base.OnGotFocus(e); }
        protected override void OnLostFocus(EventArgs e) { Invalidate(); base.OnLostFocus(e); }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Enter and Space act like a click so the link works from the keyboard;
            // SuppressKeyPress stops the key from also producing a character.
            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Space) { OnClick(EventArgs.Empty); e.Handled = e.SuppressKeyPress = true; }
            base.OnKeyDown(e);
        }
        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            try { Process.Start(new ProcessStartInfo(Destination) { UseShellExecute = true }); }
            catch (Exception) { MessageBox.Show(FindForm(), "브라우저에서 링크를 열지 못했습니다.\n" + Destination, "이노스"); }
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            // Because the control paints its own background, it clears to the parent's colour to
            // blend in, or to white when it has no parent.
            e.Graphics.Clear(Parent == null ? Color.White : Parent.BackColor);
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (FontFamily body = new FontFamily("맑은 고딕"), emoji = new FontFamily("Segoe UI Emoji"))
            using (StringFormat format = (StringFormat)StringFormat.GenericTypographic.Clone())
            {
                format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
                string[] parts = new string[] { product == "TV" ? "📺" : "🖥", product, " 살땐 ", "이노스" };
                // The base size is 13 px at 96 DPI, scaled to the screen DPI and capped at Height
                // - 8. At 144 DPI with a 28 px row it is min(19.5, 20) = 19.5.
                float size = Math.Min(13 * e.Graphics.DpiY / 96f, Height - 8);
                float[] width = new float[4]; float total = 0;
                // The first pass measures the four parts and, if they exceed Width - 12, shrinks
                // the size by that ratio. The second pass re-measures at the new size so total
                // matches what is drawn. The emoji is not measured but is given 1.5 times the
                // size.
                for (int pass = 0; pass < 2; pass++) { total = 0; for (int i = 0; i < 4; i++) using (Font f = new Font(i == 0 ? emoji : body, size, i == 1 || i == 3 ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel)) { width[i] = i == 0 ? size * 1.5f : e.Graphics.MeasureString(parts[i], f, PointF.Empty, format).Width; total += width[i]; } if (pass == 0 && total > Width - 12) size *= (Width - 12) / total; }
                // The text block is centred. The pulse rises and falls as a half sine over phases
                // 1050 to 1499, peaking at 1275.
                float x = (Width - total) / 2, y = (Height - size * 1.45f) / 2, pulse = Phase >= 1050 && Phase < 1500 ? (float)Math.Sin(Math.PI * (Phase - 1050) / 450) : 0, boost = 0.16f * pulse;
                // At the pulse peak boost is 0.16, so alpha drops to (int)(255 × 0.84) = 214, a
                // brief fade of the text; outside the fade it stays 255.
                int alpha = (int)(255 * (1 - boost));
                Color strokeColor = Color.FromArgb(alpha, Color.FromArgb(53, 104, 192)), chipColor = Color.FromArgb(alpha, Color.FromArgb(104, 113, 127));
                // Collects every glyph outline so the sheen can be clipped to the text shapes.
                using (GraphicsPath fill = new GraphicsPath())
                {
                    for (int i = 0; i < 4; i++)
                    {
                        using (GraphicsPath path = new GraphicsPath())
                        using (Brush brush = new SolidBrush(i == 3 ? strokeColor : chipColor))
                        { path.AddString(parts[i], i == 0 ? emoji : body, (i == 1 || i == 3) ? (int)FontStyle.Bold : (int)FontStyle.Regular, size, new PointF(x, y), format); e.Graphics.FillPath(brush, path); fill.AddPath(path, false); }
                        x += width[i];
                    }
                    if (Phase >= 0 && Phase < 1050)
                    {
                        // Converts a sweep across the panel into link coordinates. The band starts
                        // 60 px left of the panel's edge at phase 0 and ends 60 px past its right
                        // edge at phase 1049. Subtracting this link's offset makes both links show
                        // the same band at the same moment.
                        float sheen = -60 + ((ShimmerWidth > 0 ? ShimmerWidth : Width) + 120) * Phase / 1050 - ShimmerOffset;
                        // Saving the state lets the clip be undone after the band is drawn, so the
                        // underline is not clipped.
                        GraphicsState state = e.Graphics.Save();
                        e.Graphics.SetClip(fill);
                        using (GraphicsPath band = new GraphicsPath())
                        using (LinearGradientBrush shine = new LinearGradientBrush(new PointF(sheen - 28, 0), new PointF(sheen + 28, 0), Color.Transparent, Color.White))
                        { using (Matrix slant = new Matrix(1, 0, -.55f, 1, 0, 0)) shine.Transform = slant; shine.InterpolationColors = new ColorBlend { Colors = new Color[] { Color.FromArgb(0, 255, 255, 255), Color.FromArgb(105, 255, 255, 255), Color.FromArgb(0, 255, 255, 255) }, Positions = new float[] { 0, .5f, 1 } }; band.AddPolygon(new PointF[] { new PointF(sheen - 28, 0), new PointF(sheen + 28, 0), new PointF(sheen + 28 - Height * .55f, Height), new PointF(sheen - 28 - Height * .55f, Height) }); e.Graphics.FillPath(shine, band); }
                        e.Graphics.Restore(state);
                    }
                }
                // The underline spans exactly the centred text width and shows on hover or
                // keyboard focus.
                if (hover || Focused) using (Pen p = new Pen(Color.FromArgb(90, 37, 99, 235))) e.Graphics.DrawLine(p, (Width - total) / 2, Height - 3, (Width + total) / 2, Height - 3);
            }
        }
    }
}
