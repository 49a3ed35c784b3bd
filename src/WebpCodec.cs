using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace RenveVex
{
    /// <summary>
    /// WebP through libwebp's demux library: under Mono the exe's .config maps libwebpdemux to
    /// Debian's libwebpdemux.so.2; on Windows it is the DLL beside ffmpeg.
    /// </summary>
    internal static class WebpCodec
    {
        internal sealed class Info { public bool Animated; }

        /// <summary>
        /// Reads the RIFF header: only an extended (VP8X) file can be animated, by its flag 0x02.
        /// </summary>
        public static Info Inspect(string path)
        {
            var head = new byte[21];
            using (var s = File.OpenRead(path)) if (s.Read(head, 0, head.Length) < 16 || Encoding.ASCII.GetString(head, 0, 4) != "RIFF" || Encoding.ASCII.GetString(head, 8, 4) != "WEBP") throw new InvalidDataException("WebP 파일이 아닙니다: " + Path.GetFileName(path));
            return new Info { Animated = Encoding.ASCII.GetString(head, 12, 4) == "VP8X" && (head[20] & 2) != 0 };
        }

        const string Library = "libwebpdemux"; const int Abi = 0x0107, Bgra = 3;
        [StructLayout(LayoutKind.Sequential)] struct Options { public int ColorMode, UseThreads; [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)] public uint[] Padding; }
        [StructLayout(LayoutKind.Sequential)] struct Data { public IntPtr Bytes; public UIntPtr Size; }
        [StructLayout(LayoutKind.Sequential)] struct AnimInfo { public uint Width, Height, LoopCount, Background, FrameCount; [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public uint[] Padding; }
        [DllImport(Library)] static extern int WebPAnimDecoderOptionsInitInternal(ref Options options, int abi);
        [DllImport(Library)] static extern IntPtr WebPAnimDecoderNewInternal(ref Data data, ref Options options, int abi);
        [DllImport(Library)] static extern int WebPAnimDecoderGetInfo(IntPtr decoder, out AnimInfo info);
        [DllImport(Library)] static extern int WebPAnimDecoderGetNext(IntPtr decoder, out IntPtr buffer, out int timestamp);
        [DllImport(Library)] static extern void WebPAnimDecoderDelete(IntPtr decoder);

        /// <summary>
        /// Hands on every frame, composed on the canvas with alpha, and the time in ms at which it
        /// ends. A still WebP is one frame. The bitmap is valid only during the call.
        /// </summary>
        public static void Decode(string path, Action<Bitmap, int> frame)
        {
            byte[] bytes = File.ReadAllBytes(path);
            var pin = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            IntPtr decoder = IntPtr.Zero;
            try
            {
                var options = new Options { Padding = new uint[7] };
                if (WebPAnimDecoderOptionsInitInternal(ref options, Abi) == 0) throw new NotSupportedException("libwebpdemux 버전이 맞지 않습니다.");
                options.ColorMode = Bgra;
                var data = new Data { Bytes = pin.AddrOfPinnedObject(), Size = (UIntPtr)bytes.Length };
                decoder = WebPAnimDecoderNewInternal(ref data, ref options, Abi);
                if (decoder == IntPtr.Zero || WebPAnimDecoderGetInfo(decoder, out AnimInfo info) == 0) throw new InvalidDataException("WebP를 읽지 못했습니다: " + Path.GetFileName(path));
                for (uint i = 0; i < info.FrameCount; i++)
                {
                    if (WebPAnimDecoderGetNext(decoder, out IntPtr buffer, out int end) == 0) throw new InvalidDataException("WebP 프레임을 풀지 못했습니다: " + Path.GetFileName(path));
                    using (var b = new Bitmap((int)info.Width, (int)info.Height, (int)info.Width * 4, PixelFormat.Format32bppArgb, buffer)) frame(b, end);
                }
            }
            finally { if (decoder != IntPtr.Zero) WebPAnimDecoderDelete(decoder); pin.Free(); }
        }
    }
}
