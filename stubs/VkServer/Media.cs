// Plain stand-in for the pictures and audio files VK and Last.fm hand out: blank grey PNGs and
// silent WAV files (8 kHz, 8-bit, mono) generated on request for the VK/Last.fm stand-in server.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace VkServer
{
    static class Media
    {
        static readonly uint[] CrcTable = new uint[256];

        static Media()
        {
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                CrcTable[n] = c;
            }
        }

        public static byte[] Png(int size)
        {
            var rows = new byte[(size + 1) * size];
            for (int y = 0; y < size; y++)
                Array.Fill(rows, (byte)0xC8, y * (size + 1) + 1, size);
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal))
                z.Write(rows, 0, rows.Length);
            var header = new byte[13];
            BigEndian(header, 0, (uint)size);
            BigEndian(header, 4, (uint)size);
            header[8] = 8;
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        public static byte[] Wav(int seconds)
        {
            const int rate = 8000;
            int length = seconds * rate;
            var wav = new MemoryStream(44 + length);
            var w = new BinaryWriter(wav);
            w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + length); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate); w.Write((short)1); w.Write((short)8);
            w.Write(Encoding.ASCII.GetBytes("data")); w.Write(length);
            var silence = new byte[length];
            Array.Fill(silence, (byte)0x80);
            w.Write(silence);
            return wav.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] content)
        {
            var b = new byte[12 + content.Length];
            BigEndian(b, 0, (uint)content.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, b, 4);
            Array.Copy(content, 0, b, 8, content.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + content.Length; i++)
                crc = CrcTable[(crc ^ b[i]) & 0xFF] ^ (crc >> 8);
            BigEndian(b, 8 + content.Length, crc ^ 0xFFFFFFFF);
            s.Write(b, 0, b.Length);
        }

        static void BigEndian(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }
    }
}
