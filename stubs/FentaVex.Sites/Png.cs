// Stand-in for the manga sites the Core adapters read, not the real sites: the small PNG
// images (covers and chapter pages) it serves, generated here.
using System.Buffers.Binary;
using System.IO.Compression;
using System.Text;

namespace FentaVex.Sites;

public static class Png
{
    private static readonly (byte R, byte G, byte B)[] Palette =
    [
        (200, 60, 60), (60, 140, 200), (70, 170, 90), (230, 180, 50),
        (150, 90, 190), (240, 130, 60), (60, 180, 180), (120, 120, 120)
    ];

    /// <summary>A cover (chapter 0) or a chapter page; colours vary by title and page.</summary>
    public static byte[] Page(string slug, int chapter, int page)
    {
        var (r, g, b) = Palette[(slug.Sum(c => c) + chapter * 3 + page) % Palette.Length];
        return Solid(40, 60, r, g, b);
    }

    public static byte[] Solid(int width, int height, byte r, byte g, byte b)
    {
        // One filter byte (0: none) and then RGB for each pixel, row by row.
        var stride = 1 + width * 3;
        var raw = new byte[stride * height];
        for (var y = 0; y < height; y++)
        {
            for (var x = 0; x < width; x++)
            {
                var i = y * stride + 1 + x * 3;
                raw[i] = r;
                raw[i + 1] = g;
                raw[i + 2] = b;
            }
        }
        using var zipped = new MemoryStream();
        using (var zlib = new ZLibStream(zipped, CompressionLevel.Optimal, leaveOpen: true))
        {
            zlib.Write(raw);
        }

        var header = new byte[13];
        BinaryPrimitives.WriteInt32BigEndian(header, width);
        BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
        header[8] = 8; // bit depth
        header[9] = 2; // truecolour

        using var png = new MemoryStream();
        png.Write([137, 80, 78, 71, 13, 10, 26, 10]);
        Chunk(png, "IHDR", header);
        Chunk(png, "IDAT", zipped.ToArray());
        Chunk(png, "IEND", []);
        return png.ToArray();
    }

    private static void Chunk(Stream stream, string type, byte[] data)
    {
        var chunk = new byte[12 + data.Length];
        BinaryPrimitives.WriteInt32BigEndian(chunk, data.Length);
        Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
        data.CopyTo(chunk, 8);
        BinaryPrimitives.WriteUInt32BigEndian(chunk.AsSpan(8 + data.Length), Crc32(chunk.AsSpan(4, 4 + data.Length)));
        stream.Write(chunk);
    }

    private static uint Crc32(ReadOnlySpan<byte> bytes)
    {
        var crc = 0xFFFFFFFFu;
        foreach (var b in bytes)
        {
            crc ^= b;
            for (var k = 0; k < 8; k++)
            {
                crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
        }
        return ~crc;
    }
}
