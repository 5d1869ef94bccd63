// Stand-in for Unity's image encoders (Texture2D.EncodeToPNG/EncodeToJPG, ScreenCapture): a plain PNG writer
// (zlib through System.IO.Compression) and a plain baseline JPEG writer (4:4:4, tables of its own, written in the file).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    internal static class ImageEncoding
    {
        // Texture rows run bottom-up; image files run top-down.
        public static byte[] Png(int width, int height, Func<int, int, Color> pixel)
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
                for (int r = 0; r < height; r++)
                {
                    var row = new byte[1 + width * 4];
                    for (int x = 0; x < width; x++)
                    {
                        Color32 c = pixel(x, height - 1 - r);
                        row[1 + x * 4] = c.r; row[2 + x * 4] = c.g; row[3 + x * 4] = c.b; row[4 + x * 4] = c.a;
                    }
                    z.Write(row, 0, row.Length);
                }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new byte[13];
            PutInt(ihdr, 0, width); PutInt(ihdr, 4, height);
            ihdr[8] = 8; ihdr[9] = 6; // 8 bits, RGBA
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void PutInt(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            PutInt(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8); s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            foreach (var b in new ArraySegment<byte>(head, 4, 4)) crc = Crc(crc, b);
            foreach (var b in data) crc = Crc(crc, b);
            var tail = new byte[4];
            PutInt(tail, 0, (int)~crc);
            s.Write(tail, 0, 4);
        }

        static uint Crc(uint crc, byte b)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            return crc;
        }

        // ---- JPEG (baseline, one quantisation table and one pair of Huffman tables shared by Y, Cb and Cr) ----
        static readonly int[] zigzag = MakeZigzag();
        static int[] MakeZigzag()
        {
            var z = new int[64]; int n = 0;
            for (int s = 0; s < 15; s++)
            {
                int lo = Math.Max(0, s - 7), hi = Math.Min(s, 7);
                if (s % 2 == 0) for (int r = hi; r >= lo; r--) z[n++] = r * 8 + (s - r);
                else for (int r = lo; r <= hi; r++) z[n++] = r * 8 + (s - r);
            }
            return z;
        }

        sealed class BitWriter
        {
            public readonly MemoryStream s = new MemoryStream();
            int acc, count;
            public void Write(int bits, int n)
            {
                for (int i = n - 1; i >= 0; i--)
                {
                    acc = (acc << 1) | ((bits >> i) & 1);
                    if (++count == 8) { s.WriteByte((byte)acc); if (acc == 0xFF) s.WriteByte(0); acc = 0; count = 0; }
                }
            }
            public void Flush() { while (count != 0) Write(1, 1); }
        }

        static int Category(int v) { v = Math.Abs(v); int n = 0; while (v > 0) { n++; v >>= 1; } return n; }

        public static byte[] Jpeg(int width, int height, Func<int, int, Color> pixel, int quality)
        {
            quality = Mathf.Clamp(quality, 1, 100);
            float scale = quality < 50 ? 50f / quality : (100 - quality) / 50f;
            var q = new int[64];
            for (int i = 0; i < 64; i++) q[i] = Mathf.Clamp(Mathf.RoundToInt((8 + 6 * (i / 8 + i % 8)) * scale), 1, 255);
            // Huffman codes: DC symbols 0..11 all 4 bits long; AC symbols (EOB, ZRL, run/size pairs) all 8 bits long.
            var acSymbols = new byte[162]; int na = 0;
            acSymbols[na++] = 0x00; acSymbols[na++] = 0xF0;
            for (int run = 0; run < 16; run++) for (int size = 1; size <= 10; size++) acSymbols[na++] = (byte)(run << 4 | size);
            var acCode = new int[256];
            for (int i = 0; i < acSymbols.Length; i++) acCode[acSymbols[i]] = i;

            var o = new MemoryStream();
            void Marker(int m, byte[] body) { o.WriteByte(0xFF); o.WriteByte((byte)m); o.WriteByte((byte)((body.Length + 2) >> 8)); o.WriteByte((byte)(body.Length + 2)); o.Write(body, 0, body.Length); }
            o.WriteByte(0xFF); o.WriteByte(0xD8);
            var dqt = new byte[65];
            for (int i = 0; i < 64; i++) dqt[1 + i] = (byte)q[zigzag[i]];
            Marker(0xDB, dqt);
            Marker(0xC0, new byte[] { 8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 3, 1, 0x11, 0, 2, 0x11, 0, 3, 0x11, 0 });
            var dht = new MemoryStream();
            dht.WriteByte(0x00); for (int l = 1; l <= 16; l++) dht.WriteByte((byte)(l == 4 ? 12 : 0)); for (int i = 0; i < 12; i++) dht.WriteByte((byte)i);
            dht.WriteByte(0x10); for (int l = 1; l <= 16; l++) dht.WriteByte((byte)(l == 8 ? 162 : 0)); dht.Write(acSymbols, 0, 162);
            Marker(0xC4, dht.ToArray());
            Marker(0xDA, new byte[] { 3, 1, 0, 2, 0, 3, 0, 0, 63, 0 });

            var bw = new BitWriter();
            var prevDc = new int[3];
            var block = new float[3][]; for (int c = 0; c < 3; c++) block[c] = new float[64];
            var tmp = new float[64];
            for (int by = 0; by < height; by += 8)
                for (int bx = 0; bx < width; bx += 8)
                {
                    for (int i = 0; i < 64; i++)
                    {
                        Color32 p = pixel(Math.Min(bx + i % 8, width - 1), height - 1 - Math.Min(by + i / 8, height - 1));
                        block[0][i] = 0.299f * p.r + 0.587f * p.g + 0.114f * p.b - 128;
                        block[1][i] = -0.1687f * p.r - 0.3313f * p.g + 0.5f * p.b;
                        block[2][i] = 0.5f * p.r - 0.4187f * p.g - 0.0813f * p.b;
                    }
                    for (int c = 0; c < 3; c++)
                    {
                        Dct(block[c], tmp);
                        int dc = Mathf.RoundToInt(tmp[0] / q[0]);
                        int diff = dc - prevDc[c]; prevDc[c] = dc;
                        int cat = Category(diff);
                        bw.Write(cat, 4); if (cat > 0) bw.Write(diff < 0 ? diff + (1 << cat) - 1 : diff, cat);
                        int run = 0;
                        for (int k = 1; k < 64; k++)
                        {
                            int v = Mathf.RoundToInt(tmp[zigzag[k]] / q[zigzag[k]]);
                            if (v == 0) { run++; continue; }
                            while (run > 15) { bw.Write(acCode[0xF0], 8); run -= 16; }
                            int size = Math.Min(Category(v), 10);
                            bw.Write(acCode[run << 4 | size], 8);
                            bw.Write(v < 0 ? v + (1 << size) - 1 : v, size);
                            run = 0;
                        }
                        if (run > 0) bw.Write(acCode[0x00], 8);
                    }
                }
            bw.Flush();
            bw.s.WriteTo(o);
            o.WriteByte(0xFF); o.WriteByte(0xD9);
            return o.ToArray();
        }

        // Separable 8x8 forward DCT-II as the JPEG standard defines it.
        static void Dct(float[] input, float[] output)
        {
            var rows = new float[64];
            for (int y = 0; y < 8; y++)
                for (int u = 0; u < 8; u++)
                {
                    float s = 0;
                    for (int x = 0; x < 8; x++) s += input[y * 8 + x] * cos[x * 8 + u];
                    rows[y * 8 + u] = s * (u == 0 ? 0.35355339f : 0.5f);
                }
            for (int u = 0; u < 8; u++)
                for (int v = 0; v < 8; v++)
                {
                    float s = 0;
                    for (int y = 0; y < 8; y++) s += rows[y * 8 + u] * cos[y * 8 + v];
                    output[v * 8 + u] = s * (v == 0 ? 0.35355339f : 0.5f);
                }
        }
        static readonly float[] cos = MakeCos();
        static float[] MakeCos()
        {
            var c = new float[64];
            for (int x = 0; x < 8; x++) for (int u = 0; u < 8; u++) c[x * 8 + u] = (float)Math.Cos((2 * x + 1) * u * Math.PI / 16);
            return c;
        }
    }
}
