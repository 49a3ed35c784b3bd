using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace RenveVex
{
    // 사진 전환 설정입니다. Effect는 Names의 위치이며 0은 전환 없음, 8은 전환마다 1~7 중 무작위입니다.
    internal sealed class TransitionOptions
    {
        public int Effect; public double Seconds; public bool Loop;
        public static readonly string[] Names = { "전환 없음", "페이드", "왼쪽으로 밀기", "오른쪽으로 밀기", "위로 밀기", "아래로 밀기", "확대", "닦아내기", "무작위" };
    }

    internal static class Transitions
    {
        // Resolves the random choice (8) to one of the seven drawn effects, once per transition.
        public static int Pick(int effect, Random random) { return effect == 8 ? random.Next(1, 8) : effect; }

        /// <summary>
        /// A new frame of the same size: progress 0 is from and 1 is to, exactly. Motion eases out,
        /// so it starts fast and settles. An effect without a drawing (0) cuts at the middle.
        /// </summary>
        public static Bitmap Render(Bitmap from, Bitmap to, int effect, double progress)
        {
            int w = from.Width, h = from.Height;
            var frame = new Bitmap(w, h, PixelFormat.Format32bppArgb);
            double e = 1 - (1 - progress) * (1 - progress);
            using (var g = Graphics.FromImage(frame))
            {
                if (progress <= 0 || progress >= 1) { g.DrawImage(progress <= 0 ? from : to, 0, 0, w, h); return frame; }
                int dx = (int)Math.Round(w * e), dy = (int)Math.Round(h * e);
                switch (effect)
                {
                    case 1:
                        g.DrawImage(from, 0, 0, w, h);
                        using (var fade = new ImageAttributes()) { fade.SetColorMatrix(new ColorMatrix { Matrix33 = (float)progress }); g.DrawImage(to, new Rectangle(0, 0, w, h), 0, 0, w, h, GraphicsUnit.Pixel, fade); }
                        break;
                    case 2: g.DrawImage(from, -dx, 0, w, h); g.DrawImage(to, w - dx, 0, w, h); break;
                    case 3: g.DrawImage(from, dx, 0, w, h); g.DrawImage(to, dx - w, 0, w, h); break;
                    case 4: g.DrawImage(from, 0, -dy, w, h); g.DrawImage(to, 0, h - dy, w, h); break;
                    case 5: g.DrawImage(from, 0, dy, w, h); g.DrawImage(to, 0, dy - h, w, h); break;
                    case 6: g.DrawImage(from, 0, 0, w, h); g.DrawImage(to, (w - dx) / 2, (h - dy) / 2, dx, dy); break;
                    case 7: g.DrawImage(from, 0, 0, w, h); g.DrawImage(to, new Rectangle(0, 0, dx, h), new Rectangle(0, 0, dx, h), GraphicsUnit.Pixel); break;
                    default: g.DrawImage(progress < .5 ? from : to, 0, 0, w, h); break;
                }
            }
            return frame;
        }
    }

    /// <summary>
    /// Plays the chosen effect between two photos: each held a second, the transition taking
    /// options.Seconds, and back from the second to the first when Loop. Owns both bitmaps.
    /// </summary>
    internal sealed class TransitionPreview : Form
    {
        readonly Bitmap from, to; readonly TransitionOptions options; readonly PictureBox view = new PictureBox(); readonly Timer timer = new Timer(); readonly Stopwatch clock = new Stopwatch(); readonly Random random = new Random();
        int forward, back; long cycle = -1;
        public TransitionPreview(Bitmap from, Bitmap to, TransitionOptions options)
        {
            this.from = from; this.to = to; this.options = options;
            Text = "효과 미리보기 · " + TransitionOptions.Names[options.Effect]; FormBorderStyle = FormBorderStyle.FixedDialog; MaximizeBox = MinimizeBox = ShowInTaskbar = false; StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(from.Width + 24, from.Height + 24); BackColor = Color.White; view.Dock = DockStyle.Fill; view.SizeMode = PictureBoxSizeMode.CenterImage; Controls.Add(view);
            timer.Interval = 33; timer.Tick += (s, e) => Step(); Shown += (s, e) => { clock.Start(); Step(); timer.Start(); };
        }
        void Step()
        {
            double t = options.Seconds, length = options.Loop ? 2 * (1 + t) : 2 + t, now = clock.Elapsed.TotalSeconds;
            // Each cycle picks its effects anew, so the random choice (8) varies between rounds.
            if ((long)(now / length) != cycle) { cycle = (long)(now / length); forward = Transitions.Pick(options.Effect, random); back = Transitions.Pick(options.Effect, random); }
            now %= length;
            Bitmap frame = now < 1 ? Transitions.Render(from, to, forward, 0) : now < 1 + t ? Transitions.Render(from, to, forward, (now - 1) / t)
                : now < 2 + t ? Transitions.Render(from, to, forward, 1) : Transitions.Render(to, from, back, (now - 2 - t) / t);
            var old = view.Image; view.Image = frame; if (old != null) old.Dispose();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing) { timer.Dispose(); if (view.Image != null) view.Image.Dispose(); from.Dispose(); to.Dispose(); }
            base.Dispose(disposing);
        }
    }
}
