/*
 * Runs an end-to-end self-check that builds a short test clip with ffmpeg, turns it, WebP files
 * and generated PNG photos into GIFs through Engine, and checks their durations, size caps, frame
 * counts, pixels and the transition effects. It also checks the preview dialog and every theme in
 * the main window. The steps run in order and share the clip, the photos list and the count of
 * checks. The WebP inputs are read from tests/webp and are not created here. The first failed
 * Check throws, and the catch at the end writes the exception to result.txt and sets exit code 1
 * in place of the PASS line.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace RenveVex
{
    internal static class Tests
    {
        /// <summary>
        /// Counts every Check call, including the failing one, but the count is only reported when
        /// the whole run passes.
        /// </summary>
        private static int count;
        private static void Check(bool ok, string m)
        {
            count++;
            if (!ok) throw new Exception(m);
        }

        public static void Run()
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tests");
            Directory.CreateDirectory(dir);
            try
            {
                CancellationToken c = CancellationToken.None;
                string vid = Path.Combine(dir, "test video.mp4");
                // The clip is 1.2 s at 50 fps (60 frames), and the duration checks below measure
                // against that length.
                Engine.Run("ffmpeg", "-v error -y -f lavfi -i testsrc2=size=320x180:rate=50 -t 1.2 -c:v mpeg4 " + Engine.Q(vid), c, false);
                string webp = Path.Combine(dir, "webp", "움직임.webp");
                Check(WebpCodec.Inspect(webp).Animated && !WebpCodec.Inspect(Path.Combine(dir, "webp", "투명 사진.webp")).Animated, "WebP animation flag");
                string webpOut = Path.Combine(dir, "webp-out"); Directory.CreateDirectory(webpOut);
                // A start and length of 0 must give the whole animation, so the result has to last
                // about 1.2 s within 0.05 s.
                Result wg = Engine.Video(webp, 0, 0, 160, 50, webpOut, c, s => { }, 9000000L);
                Check(Math.Abs(Engine.Duration(wg.Path, c) - 1.2) < .05, "animated WebP full timing");
                Check(new FileInfo(wg.Path).Length < 9000000L, "WebP GIF 9MB cap");
                using (Image im = Image.FromFile(wg.Path))
                {
                    Check(im.GetFrameCount(FrameDimension.Time) > 2, "WebP animation frames");
                    // Selecting the last time frame and copying it into a Bitmap lets GetPixel
                    // read that frame rather than the first.
                    im.SelectActiveFrame(FrameDimension.Time, im.GetFrameCount(FrameDimension.Time) - 1);
                    using (Bitmap bm = new Bitmap(im))
                        Check(bm.GetPixel(30, 30).B > 230, "WebP last blue frame");
                }
                string wp = Path.Combine(dir, "webp-photo"); Directory.CreateDirectory(wp);
                List<Photo> wa = new List<Photo> { new Photo { Path = Path.Combine(dir, "webp", "투명 사진.webp"), Seconds = .6M } };
                Result wpg = Engine.Photos(wa, 160, 50, wp, c, s => { }, null);
                Check(Math.Abs(Engine.Duration(wpg.Path, c) - .6) < .06, "static WebP photo timing");
                string wt = Path.Combine(dir, "webp-trim"); Directory.CreateDirectory(wt);
                // Start 0.2 and length 0.4 must give a 0.4 s GIF, within 0.06 s.
                Result wtg = Engine.Video(webp, .2, .4, 160, 50, wt, c, s => { }, 9000000L);
                Check(Math.Abs(Engine.Duration(wtg.Path, c) - .4) < .06, "WebP trim timing");
                string video = Path.Combine(dir, "video"); Directory.CreateDirectory(video);
                Result g = Engine.Video(vid, 0, 0, 320, 50, video, c, s => { }, 9000000L);
                Check(new FileInfo(g.Path).Length <= 9000000L, "video size cap");
                Check(Math.Abs(Engine.Duration(g.Path, c) - 1.2) < .1, "video full duration");
                string v40 = Path.Combine(dir, "forty"); Directory.CreateDirectory(v40);
                // A length of 0.8 at 40 fps must still come out at about 0.8 s, within 0.11 s.
                Result f40 = Engine.Video(vid, 0, .8, 320, 40, v40, c, s => { }, 9000000L);
                Check(Math.Abs(Engine.Duration(f40.Path, c) - .8) < .11, "40fps timing");
                List<Photo> photos = new List<Photo>();
                for (int i = 0; i < 3; i++)
                {
                    string ip = Path.Combine(dir, "사진 " + i + ".png");
                    // Photo 1 is 160 wide and the others are 320, so the output can only be
                    // 320×180 if the narrow photo is fitted into the frame.
                    using (Bitmap b = new Bitmap(i == 1 ? 160 : 320, 180))
                    using (Graphics gg = Graphics.FromImage(b)) { gg.Clear(new[]{Color.Red,Color.Lime,Color.Blue}[i]); b.Save(ip, ImageFormat.Png); }
                    photos.Add(new Photo { Path = ip, Seconds = .5M + i * .1M });
                }
                string photo = Path.Combine(dir, "photos"); Directory.CreateDirectory(photo);
                // The photos last 0.5, 0.6 and 0.7 s, so the GIF must total 1.8 s.
                Result pg = Engine.Photos(photos, 320, 50, photo, c, s => { }, null);
                Check(new FileInfo(pg.Path).Length < 9000000L, "photo size cap");
                Check(Math.Abs(Engine.Duration(pg.Path, c) - 1.8) < .12, "per photo timing");
                using (Image im = Image.FromFile(pg.Path))
                {
                    Check(im.GetFrameCount(FrameDimension.Time) >= 3, "animated photo frames");
                    Check(im.Width == 320 && im.Height == 180, "aspect fit");
                }
                string save = Path.Combine(dir, "saved.gif"); Engine.Save(pg.Path, save);
                Check(File.ReadAllBytes(save).Length == File.ReadAllBytes(pg.Path).Length, "verified save");
                string tooLarge = Path.Combine(dir, "oversize.gif");
                // SetLength makes a file exactly one byte over the 9,000,000-byte cap without
                // writing any content.
                using (FileStream huge = File.Create(tooLarge)) huge.SetLength(9000001L);
                bool rejected = false; try { Engine.Save(tooLarge, save); } catch { rejected = true; }
                // Validate on the file saved earlier must not throw; if it does, the outer catch
                // fails the run.
                Check(rejected, "9MB plus one byte blocked"); Engine.Validate(save, 9000000L); File.Delete(tooLarge);
                string imp = Path.Combine(dir, "impossible"); Directory.CreateDirectory(imp);
                // A 10-byte cap cannot be met, so every attempt must fail and no candidate.gif may
                // be left behind.
                rejected = false; try { Engine.Video(vid, 0, .2, 160, 20, imp, c, s => { }, 10L); } catch { rejected = true; }
                Check(rejected && !File.Exists(Path.Combine(imp, "candidate.gif")), "all failed candidates deleted");
                // A start past the clip's end leaves no frames; that must throw, not give an empty GIF.
                rejected = false; try { Engine.Video(vid, 5, 0, 160, 20, imp, c, s => { }, 9000000L); } catch { rejected = true; }
                Check(rejected, "empty range refused");
                // The token is cancelled before the call, so only OperationCanceledException
                // counts as a pass; any other exception reaches the outer catch and fails the run.
                CancellationTokenSource ts = new CancellationTokenSource(); ts.Cancel(); rejected = false; try { Engine.Duration(vid, ts.Token); } catch (OperationCanceledException) { rejected = true; } Check(rejected, "cancellation respected"); ts.Dispose();
                using (Bitmap from = new Bitmap(160, 100)) using (Bitmap to = new Bitmap(160, 100))
                {
                    using (Graphics g2 = Graphics.FromImage(from)) g2.Clear(Color.Red);
                    using (Graphics g2 = Graphics.FromImage(to)) g2.Clear(Color.Blue);
                    for (int e = 1; e <= 7; e++)
                    {
                        // Each effect is rendered from red to blue at progress 0, 0.5 and 1.
                        using (Bitmap a0 = Transitions.Render(from, to, e, 0), am = Transitions.Render(from, to, e, .5), a1 = Transitions.Render(from, to, e, 1))
                        {
                            Check(a0.GetPixel(80, 50).R == 255 && a1.GetPixel(80, 50).B == 255, "transition endpoints " + e);
                            // The midpoint only has to differ from the start at the centre or at
                            // x=20, because some effects may leave the centre unchanged halfway.
                            Check(am.GetPixel(80, 50).ToArgb() != a0.GetPixel(80, 50).ToArgb() || am.GetPixel(20, 50).ToArgb() != a0.GetPixel(20, 50).ToArgb(), "transition intermediate " + e);
                            am.Save(Path.Combine(dir, "effect-middle-" + e + ".png"));
                        }
                    }
                }
                // The preview dialog plays between two fitted photos and owns them: closing it
                // disposes both, so their Width can no longer be read.
                Bitmap pa = Engine.FitPhoto(photos[0].Path, 160, 0), pb = Engine.FitPhoto(photos[1].Path, 160, pa.Height);
                // Sleep blocks this thread, and DoEvents then handles the messages queued
                // meanwhile, before the using block disposes the dialog.
                using (TransitionPreview tp = new TransitionPreview(pa, pb, new TransitionOptions { Effect = 8, Seconds = .4, Loop = true })) { tp.Show(); Thread.Sleep(1200); Application.DoEvents(); }
                // Reading Width from a disposed GDI+ Bitmap throws ArgumentException, so the
                // exception shows that the dialog disposed pb.
                rejected = false; try { int gone = pb.Width; } catch (ArgumentException) { rejected = true; }
                Check(rejected, "effect preview owns its photos");
                List<Photo> effects = new List<Photo> { new Photo { Path = photos[0].Path, Seconds = .2M }, new Photo { Path = photos[1].Path, Seconds = .3M } };
                for (int e = 1; e <= 8; e++)
                {
                    string folder = Path.Combine(dir, "effect-" + e); Directory.CreateDirectory(folder);
                    Result sl = Engine.Photos(effects, 160, 20, folder, c, s => { }, new TransitionOptions { Effect = e, Seconds = .4, Loop = true });
                    // With Loop set, there is a transition after each photo, including last to
                    // first: 0.2 + 0.3 + 2 × 0.4 = 1.3 s.
                    Check(Math.Abs(Engine.Duration(sl.Path, c) - 1.3) < .08, "effect GIF duration " + e);
                    Engine.Validate(sl.Path, 9000000L);
                    using (Image im = Image.FromFile(sl.Path))
                        Check(im.GetFrameCount(FrameDimension.Time) > 10, "effect GIF has intermediate frames " + e);
                }
                string noLoop = Path.Combine(dir, "effect-no-loop"); Directory.CreateDirectory(noLoop);
                Result nl = Engine.Photos(effects, 160, 20, noLoop, c, s => { }, new TransitionOptions { Effect = 7, Seconds = .4, Loop = false });
                // Without Loop only one transition remains: 0.2 + 0.3 + 0.4 = 0.9 s.
                Check(Math.Abs(Engine.Duration(nl.Path, c) - .9) < .08, "last-to-first option");
                string solo = Path.Combine(dir, "effect-solo"); Directory.CreateDirectory(solo);
                Result one = Engine.Photos(new List<Photo> { effects[0] }, 160, 20, solo, c, s => { }, new TransitionOptions { Effect = 7, Seconds = .4 });
                // A single photo gets no transition, so only its own 0.2 s remains.
                Check(Math.Abs(Engine.Duration(one.Path, c) - .2) < .08, "single photo no transitions");
                using (MainWindow w = new MainWindow(true))
                {
                    // Shrinking to MinimumSize means each screenshot shows the smallest layout.
                    w.Show(); Application.DoEvents(); w.Size = w.MinimumSize;
                    for (int i = 0; i < Theme.All.Length; i++)
                    {
                        w.Styles.SelectStyle(i); Application.DoEvents();
                        Check(w.BackColor == Theme.All[i].Background, "style applied");
                        w.Shot(Path.Combine(dir, "style-" + i + ".png"));
                    }
                    w.Close();
                }
                File.WriteAllText(Path.Combine(dir, "result.txt"), "PASS: " + count + " checks. Real video/photos, timing, size rejection, safe save, optimization failure, cancellation, UI.");
            }
            catch (Exception x) { File.WriteAllText(Path.Combine(dir, "result.txt"), x.ToString()); Environment.ExitCode = 1; }
        }
    }
}
