using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace RenveVex
{
    // 사진 한 장과 그 사진을 보여 줄 시간입니다.
    internal sealed class Photo
    {
        public string Path; public decimal Seconds;
        public override string ToString() { return System.IO.Path.GetFileName(Path) + " · " + Seconds.ToString("0.0") + "초"; }
    }

    // 작업 폴더 안의 완성된 GIF입니다. Name은 창이 정합니다.
    internal sealed class Result
    {
        public string Path, Name;
        public override string ToString() { return Name + " · " + new FileInfo(Path).Length.ToString("N0") + " 바이트"; }
    }

    /// <summary>
    /// The conversions: ffmpeg and ffprobe do the media work, WebP comes through WebpCodec, and
    /// every GIF is held to its byte cap by ever smaller tries.
    /// </summary>
    internal static class Engine
    {
        const long Cap = 9000000L;
        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        public static string Q(string path) { return "\"" + path + "\""; }

        /// <summary>
        /// Runs a tool found beside the program (Windows) or on the PATH. A non-zero exit throws
        /// with the tool's error text; cancelling ends the process and throws.
        /// </summary>
        public static string Run(string exe, string arguments, CancellationToken token, bool output)
        {
            token.ThrowIfCancellationRequested();
            string local = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe + ".exe");
            var info = new ProcessStartInfo(File.Exists(local) ? local : exe, arguments) { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true, StandardOutputEncoding = Encoding.UTF8, StandardErrorEncoding = Encoding.UTF8 };
            using (var p = Process.Start(info))
            {
                Task<string> text = p.StandardOutput.ReadToEndAsync(), error = p.StandardError.ReadToEndAsync();
                using (token.Register(() => { try { p.Kill(); } catch { } })) p.WaitForExit();
                token.ThrowIfCancellationRequested();
                if (p.ExitCode != 0) throw new Exception(exe + " 오류: " + error.Result.Trim());
                return output ? text.Result : null;
            }
        }

        public static double Duration(string path, CancellationToken token)
        {
            return double.Parse(Run("ffprobe", "-v error -show_entries format=duration -of default=nw=1:nk=1 " + Q(path), token, true).Trim(), Invariant);
        }

        /// <summary>
        /// A new bitmap of the photo. Height 0 keeps the photo's aspect at that width; otherwise the
        /// photo is fitted, centred, into width x height. The canvas is white: a transparent GIF
        /// pixel would show the previous frame through it.
        /// </summary>
        public static Bitmap FitPhoto(string path, int width, int height)
        {
            Bitmap fitted = null;
            Action<Image> fit = source =>
            {
                int h = height > 0 ? height : Math.Max(1, (int)Math.Round((double)width * source.Height / source.Width));
                double scale = Math.Min((double)width / source.Width, (double)h / source.Height);
                int w = (int)Math.Round(source.Width * scale), sh = (int)Math.Round(source.Height * scale);
                fitted = new Bitmap(width, h, PixelFormat.Format32bppArgb);
                using (var g = Graphics.FromImage(fitted)) { g.Clear(Color.White); g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic; g.DrawImage(source, (width - w) / 2, (h - sh) / 2, w, sh); }
            };
            if (Path.GetExtension(path).ToLowerInvariant() == ".webp") WebpCodec.Decode(path, (frame, end) => { if (fitted == null) fit(frame); });
            else using (var stream = File.OpenRead(path)) using (var source = Image.FromStream(stream)) fit(source);
            return fitted;
        }

        /// <summary>
        /// One GIF of all photos. The first photo sets the frame and the others are fitted into it;
        /// each still is one GIF frame held its own seconds, and transition frames last 1/fps.
        /// </summary>
        public static Result Photos(List<Photo> photos, int width, int fps, string work, CancellationToken token, Action<string> update, TransitionOptions options)
        {
            var frames = new List<Bitmap>();
            try
            {
                update("사진 " + photos.Count + "장을 맞추는 중...");
                foreach (var photo in photos) { token.ThrowIfCancellationRequested(); frames.Add(FitPhoto(photo.Path, width, frames.Count == 0 ? 0 : frames[0].Height)); }
                var list = new StringBuilder("ffconcat version 1.0\n"); int n = 0; double last = 0; var random = new Random();
                Action<Bitmap, double> add = (frame, seconds) => { Listed(list, work, "frame" + (n++).ToString("00000") + ".png", frame, seconds); last = seconds; };
                bool transitions = options != null && options.Effect != 0 && frames.Count > 1;
                int steps = transitions ? Math.Max(1, (int)Math.Round(options.Seconds * fps)) : 0;
                for (int i = 0; i < frames.Count; i++)
                {
                    add(frames[i], (double)photos[i].Seconds);
                    if (!transitions || (i == frames.Count - 1 && !options.Loop)) continue;
                    update("전환 효과를 그리는 중... " + (i + 1) + "/" + frames.Count);
                    int effect = Transitions.Pick(options.Effect, random);
                    for (int s = 1; s <= steps; s++) { token.ThrowIfCancellationRequested(); using (var b = Transitions.Render(frames[i], frames[(i + 1) % frames.Count], effect, (double)s / (steps + 1))) add(b, 1.0 / fps); }
                }
                string listPath = Path.Combine(work, "photos.txt"); File.WriteAllText(listPath, list.ToString());
                return Shrink("-f concat -safe 0 -i " + Q(listPath), "-fps_mode vfr -final_delay " + (int)Math.Round(last * 100), width, 0, work, token, update, Cap, "사진 움짤");
            }
            finally { foreach (var f in frames) f.Dispose(); }
        }

        /// <summary>
        /// One GIF of a video or an animated WebP from start for length seconds (0 = to the end).
        /// WebP frames are decoded to PNG files with a concat list, as ffmpeg can't read them.
        /// </summary>
        public static Result Video(string path, double start, double length, int width, int fps, string work, CancellationToken token, Action<string> update, long cap)
        {
            string name = Path.GetFileName(path), input = "-i " + Q(path);
            bool webp = Path.GetExtension(path).ToLowerInvariant() == ".webp";
            if (webp)
            {
                update(name + " · WebP 프레임을 푸는 중...");
                var list = new StringBuilder("ffconcat version 1.0\n"); int n = 0, previous = 0; string lastFile = null;
                WebpCodec.Decode(path, (frame, end) => { token.ThrowIfCancellationRequested(); lastFile = "webp" + (n++).ToString("00000") + ".png"; Listed(list, work, lastFile, frame, (end - previous) / 1000.0); previous = end; });
                // The last frame is listed once more so the stream reaches the animation's end.
                list.Append("file " + lastFile + "\noption framerate 100\n");
                if (length <= 0) length = Math.Max(.01, previous / 1000.0 - start);
                string listPath = Path.Combine(work, "webp.txt"); File.WriteAllText(listPath, list.ToString());
                input = "-f concat -safe 0 -i " + Q(listPath);
            }
            string trim = (start > 0 ? "-ss " + start.ToString(Invariant) + " " : "") + (length > 0 ? "-t " + length.ToString(Invariant) + " " : "");
            // A video seeks on input; a WebP still can span the start, so its list is trimmed after decoding.
            return Shrink(webp ? input + " " + trim : trim + input, "-an", width, fps, work, token, update, cap, name);
        }

        // Saves a frame as a PNG in work and lists it for ffmpeg's concat input. framerate 100 gives
        // the list centisecond timestamps, the GIF's own unit.
        static void Listed(StringBuilder list, string work, string name, Bitmap frame, double seconds)
        {
            frame.Save(Path.Combine(work, name), ImageFormat.Png);
            list.Append("file " + name + "\noption framerate 100\nduration " + seconds.ToString(Invariant) + "\n");
        }

        /// <summary>
        /// Tries ever smaller GIFs (less width, then fewer frames and colours) until one is within
        /// cap. Each try is candidate.gif in work, deleted when over; none is left when all fail.
        /// With fps 0 (photos) the frames keep their own timing; otherwise each try resamples to its rate.
        /// </summary>
        static Result Shrink(string input, string output, int width, int fps, string work, CancellationToken token, Action<string> update, long cap, string label)
        {
            string candidate = Path.Combine(work, "candidate.gif");
            try
            {
                for (int t = 0; t < 6; t++)
                {
                    int w = Math.Max(32, width * (10 - t) / 10), f = Math.Max(5, fps * (6 - t) / 6), colours = 256 >> (t / 2);
                    update(label + " · " + (t + 1) + "번째 시도 · 너비 " + w + (fps > 0 ? " · " + f + "fps" : "") + " · " + colours + "색");
                    string filter = (fps > 0 ? "fps=" + f + "," : "") + "scale=" + w + ":-1:flags=lanczos,split[a][b];[a]palettegen=max_colors=" + colours + "[p];[b][p]paletteuse=dither=bayer:bayer_scale=4:diff_mode=rectangle";
                    Run("ffmpeg", "-v error -y " + input + " -vf \"" + filter + "\" " + output + " -loop 0 " + Q(candidate), token, false);
                    long size = new FileInfo(candidate).Length;
                    // ffmpeg writes an empty file when the range holds no frames, as with a start past the end.
                    if (size == 0) throw new Exception("선택한 구간에 프레임이 없습니다. 시작 시간과 길이를 확인해 주세요.");
                    if (size <= cap)
                    {
                        string result = Path.Combine(work, "result.gif");
                        File.Delete(result); File.Move(candidate, result);
                        return new Result { Path = result };
                    }
                    File.Delete(candidate);
                }
                throw new Exception("GIF를 " + cap.ToString("N0") + " 바이트 이하로 줄이지 못했습니다. 길이나 너비를 줄여 주세요.");
            }
            finally { if (File.Exists(candidate)) File.Delete(candidate); }
        }

        public static void Validate(string path, long cap)
        {
            if (!File.Exists(path)) throw new FileNotFoundException("GIF 파일이 없습니다.", path);
            long size = new FileInfo(path).Length;
            if (size > cap) throw new Exception("GIF가 " + cap.ToString("N0") + " 바이트를 넘습니다: " + size.ToString("N0") + " 바이트");
            var head = new byte[6]; int read;
            using (var s = File.OpenRead(path)) read = s.Read(head, 0, 6);
            string signature = Encoding.ASCII.GetString(head, 0, read);
            if (signature != "GIF87a" && signature != "GIF89a") throw new Exception("GIF 파일이 아닙니다: " + Path.GetFileName(path));
        }

        /// <summary>
        /// Writes a checked copy through a temp file beside the target, moved into place only when
        /// it matches the source; a refused save leaves an existing target as it was.
        /// </summary>
        public static void Save(string source, string target)
        {
            Validate(source, Cap);
            string tmp = target + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                File.Copy(source, tmp);
                Validate(tmp, Cap);
                if (!File.ReadAllBytes(tmp).SequenceEqual(File.ReadAllBytes(source))) throw new IOException("저장한 파일이 원본과 다릅니다.");
                if (File.Exists(target)) File.Replace(tmp, target, null); else File.Move(tmp, target);
            }
            finally { if (File.Exists(tmp)) File.Delete(tmp); }
        }
    }
}
