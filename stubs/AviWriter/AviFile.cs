// Stand-in for the AviWriter library (AVI files written through Video for Windows): writes a
// RIFF AVI file with one video stream in managed code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace AviWriter
{
    /// <summary>
    /// An AVI file being written. Frames are cropped or padded to the size given at creation;
    /// Dispose writes the index and the frame counts.
    /// </summary>
    public class AviFile : IDisposable
    {
        private const int AVIF_HASINDEX = 0x10;
        private const int AVIIF_KEYFRAME = 0x10;

        private readonly AviCodec _codec;
        private readonly int _width;
        private readonly int _height;
        private readonly string _chunkId;
        private readonly byte[] _pixels;
        private readonly List<int[]> _index = new List<int[]>();
        private FileStream _stream;
        private BinaryWriter _writer;
        private long _avihPos;
        private long _strhPos;
        private long _moviPos;
        private int _maxFrameSize;

        /// <summary>
        /// Creates or overwrites filename; a null codec writes uncompressed RGB24 frames.
        /// </summary>
        public AviFile(string filename, AviCodec codec, int width, int height, float fps)
        {
            if (width <= 0 || height <= 0 || !(fps > 0))
                throw new ArgumentException("Invalid video size or frame rate.");
            _codec = codec ?? new AviCodec("Uncompressed RGB24");
            _width = width;
            _height = height;
            _chunkId = _codec.BitCount == 0 ? "00dc" : "00db";
            _pixels = new byte[width * height * 4];

            _stream = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite);
            _writer = new BinaryWriter(_stream);

            byte[] format = _codec.GetFormat(width, height);
            int rate = (int)Math.Round(fps * 1000);

            WriteFourCC("RIFF");
            _writer.Write(0);
            WriteFourCC("AVI ");

            WriteFourCC("LIST");
            _writer.Write(4 + 8 + 56 + 12 + 8 + 56 + 8 + format.Length);
            WriteFourCC("hdrl");
            WriteFourCC("avih");
            _writer.Write(56);
            _avihPos = _stream.Position;
            _writer.Write((int)Math.Round(1000000.0 / fps));
            _writer.Write(0);
            _writer.Write(0);
            _writer.Write(AVIF_HASINDEX);
            _writer.Write(0);               // total frames, set on Dispose
            _writer.Write(0);
            _writer.Write(1);
            _writer.Write(0);               // suggested buffer size, set on Dispose
            _writer.Write(width);
            _writer.Write(height);
            _writer.Write(new byte[16]);

            WriteFourCC("LIST");
            _writer.Write(4 + 8 + 56 + 8 + format.Length);
            WriteFourCC("strl");
            WriteFourCC("strh");
            _writer.Write(56);
            _strhPos = _stream.Position;
            WriteFourCC("vids");
            WriteFourCC(_codec.FourCC);
            _writer.Write(0);
            _writer.Write(0);
            _writer.Write(0);
            _writer.Write(1000);            // scale
            _writer.Write(rate);            // rate: frames per second = rate / scale
            _writer.Write(0);
            _writer.Write(0);               // length in frames, set on Dispose
            _writer.Write(0);               // suggested buffer size, set on Dispose
            _writer.Write(_codec.BitCount == 0 ? _codec.Quality * 100 : -1);
            _writer.Write(0);
            _writer.Write((short)0);
            _writer.Write((short)0);
            _writer.Write((short)width);
            _writer.Write((short)height);
            WriteFourCC("strf");
            _writer.Write(format.Length);
            _writer.Write(format);

            WriteFourCC("LIST");
            _writer.Write(0);
            _moviPos = _stream.Position;
            WriteFourCC("movi");
        }

        /// <summary>
        /// Appends one frame; the part outside the file's size is cut off, missing parts are black.
        /// </summary>
        public void AddFrame(Bitmap frame)
        {
            int w = Math.Min(_width, frame.Width);
            int h = Math.Min(_height, frame.Height);
            Array.Clear(_pixels, 0, _pixels.Length);
            var data = frame.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < h; y++)
                Marshal.Copy(data.Scan0 + y * data.Stride, _pixels, y * _width * 4, w * 4);
            frame.UnlockBits(data);

            byte[] chunk = _codec.Encode(_pixels, _width, _height);
            _index.Add(new[] { (int)(_stream.Position - _moviPos), chunk.Length });
            _maxFrameSize = Math.Max(_maxFrameSize, chunk.Length);
            WriteFourCC(_chunkId);
            _writer.Write(chunk.Length);
            _writer.Write(chunk);
            if (chunk.Length % 2 != 0)
                _writer.Write((byte)0);
        }

        /// <summary>
        /// Writes the idx1 index, the sizes and the frame counts, and closes the file.
        /// </summary>
        public void Dispose()
        {
            if (_stream == null)
                return;

            long end = _stream.Position;
            WriteFourCC("idx1");
            _writer.Write(_index.Count * 16);
            foreach (var entry in _index)
            {
                WriteFourCC(_chunkId);
                _writer.Write(AVIIF_KEYFRAME);
                _writer.Write(entry[0]);
                _writer.Write(entry[1]);
            }
            long fileEnd = _stream.Position;

            Patch(4, (int)(fileEnd - 8));
            Patch(_moviPos - 4, (int)(end - _moviPos));
            Patch(_avihPos + 16, _index.Count);
            Patch(_avihPos + 28, _maxFrameSize);
            Patch(_strhPos + 32, _index.Count);
            Patch(_strhPos + 36, _maxFrameSize);

            _writer.Dispose();
            _stream = null;
        }

        internal static int FourCCValue(string fourCC)
        {
            return BitConverter.ToInt32(Encoding.ASCII.GetBytes(fourCC), 0);
        }

        private void WriteFourCC(string fourCC)
        {
            _writer.Write(Encoding.ASCII.GetBytes(fourCC));
        }

        private void Patch(long position, int value)
        {
            _stream.Position = position;
            _writer.Write(value);
        }
    }
}
