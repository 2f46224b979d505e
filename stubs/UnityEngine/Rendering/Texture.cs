// Stand-in for the Unity engine: Texture, Texture2D (pixels kept as a Color array, image size read from PNG/JPEG data, a baseline JPEG encoder), RenderTexture, Cubemap.
using System;
using System.IO;

namespace UnityEngine
{
	public enum TextureFormat
	{
		RGB24 = 3,
		RGBA32 = 4,
		RGB565 = 7
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0
	}

	/// <summary>
	/// This stub names no faces, unlike Unity's PositiveX to NegativeZ (0 to 5). A value cast from
	/// 0 to 5 picks the matching array in Cubemap.faces.
	/// </summary>
	public enum CubemapFace
	{
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public sealed class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		/// <summary>
		/// textureFormat and mipChain are ignored in this stub, unlike Unity, which keeps the
		/// format and whether the texture has mip levels; here every texture is a Color array
		/// whatever format is asked for.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			Resize(width, height);
		}

		void Resize(int w, int h)
		{
			width = w;
			height = h;
			pixels = new Color[w * h];
		}

		/// <summary>Pixels of a mip level: level 0 as stored, each further level halves the size by averaging 2x2 blocks.</summary>
		public Color[] GetPixels(int miplevel)
		{
			Color[] level = (Color[])pixels.Clone();
			int w = width, h = height;
			// Levels are averaged from level 0 on each call, even for a texture made without a mip
			// chain, and stop at 1x1: a 4x2 texture gives 2x1 at level 1 and 1x1 at level 2 and
			// above.
			for (int m = 0; m < miplevel && (w > 1 || h > 1); m++)
			{
				int nw = Math.Max(1, w / 2), nh = Math.Max(1, h / 2);
				Color[] next = new Color[nw * nh];
				for (int y = 0; y < nh; y++)
				{
					for (int x = 0; x < nw; x++)
					{
						int x0 = Math.Min(x * 2, w - 1), x1 = Math.Min(x * 2 + 1, w - 1);
						int y0 = Math.Min(y * 2, h - 1), y1 = Math.Min(y * 2 + 1, h - 1);
						next[y * nw + x] = (level[y0 * w + x0] + level[y0 * w + x1] + level[y1 * w + x0] + level[y1 * w + x1]) * 0.25f;
					}
				}
				level = next;
				w = nw;
				h = nh;
			}
			return level;
		}

		/// <summary>Nothing to upload to: the pixels stay as set.</summary>
		public void Apply()
		{
		}

		/// <summary>Copies the given rectangle of the active render target to (destX, destY): nothing is ever drawn into one, so its pixels are clear.</summary>
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			// Only the size of source is used here; its x and y are ignored and no render target
			// is read, not even RenderTexture.active, while Unity reads that rectangle from the
			// active target. recalculateMipMaps is ignored as well.
			int sw = (int)source.width, sh = (int)source.height;
			for (int y = 0; y < sh; y++)
			{
				int ty = destY + y;
				if (ty < 0 || ty >= height)
					continue;
				for (int x = 0; x < sw; x++)
				{
					int tx = destX + x;
					if (tx < 0 || tx >= width)
						continue;
					pixels[ty * width + tx] = new Color(0f, 0f, 0f, 0f);
				}
			}
		}

		public void ReadPixels(Rect source, int destX, int destY)
		{
			ReadPixels(source, destX, destY, true);
		}

		/// <summary>Takes the size of a PNG or JPEG image and clears the pixels to it; the pixel data is not decoded. False if the data is neither.</summary>
		public bool LoadImage(byte[] data)
		{
			int w, h;
			if (!ImageSize(data, out w, out h))
				return false;
			Resize(w, h);
			return true;
		}

		static bool ImageSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d == null)
				return false;
			// PNG: 8-byte signature, then the IHDR chunk with width and height big-endian.
			if (d.Length >= 24 && d[0] == 0x89 && d[1] == (byte)'P' && d[2] == (byte)'N' && d[3] == (byte)'G')
			{
				w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
				h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
				return w > 0 && h > 0;
			}
			// JPEG: walk the markers to the start-of-frame segment.
			if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < d.Length)
				{
					if (d[i] != 0xFF)
						return false;
					byte marker = d[i + 1];
					if (marker == 0xFF)
					{
						i++;
						continue;
					}
					int len = (d[i + 2] << 8) | d[i + 3];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						h = (d[i + 5] << 8) | d[i + 6];
						w = (d[i + 7] << 8) | d[i + 8];
						return w > 0 && h > 0;
					}
					i += 2 + len;
				}
			}
			return false;
		}

		/// <summary>The pixels as a baseline JPEG (JFIF, 4:4:4) at the given quality (1-100).</summary>
		public byte[] EncodeToJPG(int quality)
		{
			return JpegEncoder.Encode(pixels, width, height, quality);
		}
	}

	public class RenderTexture : Texture
	{
		/// <summary>
		/// This is a plain field in this stub, so setting it selects no render target and
		/// ReadPixels above never reads it. In Unity, setting active changes the current render
		/// target.
		/// </summary>
		public static RenderTexture active;

		public int antiAliasing = 1;

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.ARGB32)
		{
		}

		/// <summary>
		/// depth and format are ignored in this stub, and only the size is kept.
		/// </summary>
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>Frees the GPU copy; this stand-in keeps none.</summary>
		public void Release()
		{
		}
	}

	public sealed class Cubemap : Texture
	{
		readonly Color[][] faces = new Color[6][];

		/// <summary>
		/// textureFormat and mipChain are ignored in this stub, which keeps only the size and six
		/// cleared faces.
		/// </summary>
		public Cubemap(int width, TextureFormat textureFormat, bool mipChain)
		{
			this.width = width;
			this.height = width;
			for (int i = 0; i < 6; i++)
				faces[i] = new Color[width * width];
		}

		public void SetPixels(Color[] colors, CubemapFace face)
		{
			faces[(int)face] = (Color[])colors.Clone();
		}

		/// <summary>Nothing to upload to: the faces stay as set.</summary>
		public void Apply()
		{
		}
	}

	// Baseline JPEG encoder (sequential DCT, Huffman tables of the JPEG standard's Annex K).
	static class JpegEncoder
	{
		static readonly int[] ZigZag = {
			0, 1, 8, 16, 9, 2, 3, 10, 17, 24, 32, 25, 18, 11, 4, 5,
			12, 19, 26, 33, 40, 48, 41, 34, 27, 20, 13, 6, 7, 14, 21, 28,
			35, 42, 49, 56, 57, 50, 43, 36, 29, 22, 15, 23, 30, 37, 44, 51,
			58, 59, 52, 45, 38, 31, 39, 46, 53, 60, 61, 54, 47, 55, 62, 63 };

		static readonly int[] LumaQuant = {
			16, 11, 10, 16, 24, 40, 51, 61, 12, 12, 14, 19, 26, 58, 60, 55,
			14, 13, 16, 24, 40, 57, 69, 56, 14, 17, 22, 29, 51, 87, 80, 62,
			18, 22, 37, 56, 68, 109, 103, 77, 24, 35, 55, 64, 81, 104, 113, 92,
			49, 64, 78, 87, 103, 121, 120, 101, 72, 92, 95, 98, 112, 100, 103, 99 };

		static readonly int[] ChromaQuant = {
			17, 18, 24, 47, 99, 99, 99, 99, 18, 21, 26, 66, 99, 99, 99, 99,
			24, 26, 56, 99, 99, 99, 99, 99, 47, 66, 99, 99, 99, 99, 99, 99,
			99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99,
			99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99 };

		static readonly byte[] DcLumaBits = { 0, 1, 5, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0 };
		static readonly byte[] DcLumaVals = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
		static readonly byte[] DcChromaBits = { 0, 3, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0 };
		static readonly byte[] DcChromaVals = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
		static readonly byte[] AcLumaBits = { 0, 2, 1, 3, 3, 2, 4, 3, 5, 5, 4, 4, 0, 0, 1, 0x7d };
		static readonly byte[] AcLumaVals = {
			0x01, 0x02, 0x03, 0x00, 0x04, 0x11, 0x05, 0x12, 0x21, 0x31, 0x41, 0x06, 0x13, 0x51, 0x61, 0x07,
			0x22, 0x71, 0x14, 0x32, 0x81, 0x91, 0xa1, 0x08, 0x23, 0x42, 0xb1, 0xc1, 0x15, 0x52, 0xd1, 0xf0,
			0x24, 0x33, 0x62, 0x72, 0x82, 0x09, 0x0a, 0x16, 0x17, 0x18, 0x19, 0x1a, 0x25, 0x26, 0x27, 0x28,
			0x29, 0x2a, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49,
			0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59, 0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69,
			0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x83, 0x84, 0x85, 0x86, 0x87, 0x88, 0x89,
			0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5, 0xa6, 0xa7,
			0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4, 0xb5, 0xb6, 0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3, 0xc4, 0xc5,
			0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda, 0xe1, 0xe2,
			0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf1, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8,
			0xf9, 0xfa };
		static readonly byte[] AcChromaBits = { 0, 2, 1, 2, 4, 4, 3, 4, 7, 5, 4, 4, 0, 1, 2, 0x77 };
		static readonly byte[] AcChromaVals = {
			0x00, 0x01, 0x02, 0x03, 0x11, 0x04, 0x05, 0x21, 0x31, 0x06, 0x12, 0x41, 0x51, 0x07, 0x61, 0x71,
			0x13, 0x22, 0x32, 0x81, 0x08, 0x14, 0x42, 0x91, 0xa1, 0xb1, 0xc1, 0x09, 0x23, 0x33, 0x52, 0xf0,
			0x15, 0x62, 0x72, 0xd1, 0x0a, 0x16, 0x24, 0x34, 0xe1, 0x25, 0xf1, 0x17, 0x18, 0x19, 0x1a, 0x26,
			0x27, 0x28, 0x29, 0x2a, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48,
			0x49, 0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59, 0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68,
			0x69, 0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x82, 0x83, 0x84, 0x85, 0x86, 0x87,
			0x88, 0x89, 0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5,
			0xa6, 0xa7, 0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4, 0xb5, 0xb6, 0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3,
			0xc4, 0xc5, 0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda,
			0xe2, 0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8,
			0xf9, 0xfa };

		// Cos[x * 8 + u] = cos((2x + 1) u pi / 16)
		static readonly double[] Cos = MakeCos();

		static double[] MakeCos()
		{
			double[] c = new double[64];
			for (int x = 0; x < 8; x++)
			{
				for (int u = 0; u < 8; u++)
					c[x * 8 + u] = Math.Cos((2 * x + 1) * u * Math.PI / 16);
			}
			return c;
		}

		sealed class BitWriter
		{
			readonly Stream output;
			int buffer;
			int count;

			public BitWriter(Stream output)
			{
				this.output = output;
			}

			public void Write(int code, int length)
			{
				for (int i = length - 1; i >= 0; i--)
				{
					buffer = (buffer << 1) | ((code >> i) & 1);
					count++;
					if (count == 8)
					{
						output.WriteByte((byte)buffer);
						if (buffer == 0xFF)
							output.WriteByte(0);
						buffer = 0;
						count = 0;
					}
				}
			}

			public void Flush()
			{
				while (count != 0)
					Write(1, 1);
			}
		}

		// Code and length for each symbol from the table's bit counts and values.
		static void BuildCodes(byte[] bits, byte[] vals, out int[] codes, out int[] lengths)
		{
			codes = new int[256];
			lengths = new int[256];
			int code = 0, k = 0;
			for (int len = 1; len <= 16; len++)
			{
				for (int i = 0; i < bits[len - 1]; i++)
				{
					codes[vals[k]] = code;
					lengths[vals[k]] = len;
					code++;
					k++;
				}
				code <<= 1;
			}
		}

		static int[] ScaleQuant(int[] table, int quality)
		{
			quality = Math.Max(1, Math.Min(100, quality));
			int scale = quality < 50 ? 5000 / quality : 200 - quality * 2;
			int[] result = new int[64];
			for (int i = 0; i < 64; i++)
				result[i] = Math.Max(1, Math.Min(255, (table[i] * scale + 50) / 100));
			return result;
		}

		static void WriteSegment(Stream s, int marker, byte[] body)
		{
			s.WriteByte(0xFF);
			s.WriteByte((byte)marker);
			s.WriteByte((byte)((body.Length + 2) >> 8));
			s.WriteByte((byte)((body.Length + 2) & 0xFF));
			s.Write(body, 0, body.Length);
		}

		static void WriteHuffmanTable(MemoryStream body, int tableClassAndId, byte[] bits, byte[] vals)
		{
			body.WriteByte((byte)tableClassAndId);
			body.Write(bits, 0, bits.Length);
			body.Write(vals, 0, vals.Length);
		}

		static int Magnitude(int v)
		{
			v = Math.Abs(v);
			int n = 0;
			while (v != 0)
			{
				n++;
				v >>= 1;
			}
			return n;
		}

		static void EncodeBlock(BitWriter bw, float[] block, int[] quant, ref int lastDc,
			int[] dcCodes, int[] dcLengths, int[] acCodes, int[] acLengths)
		{
			// Forward 2-D DCT, rows then columns.
			double[] tmp = new double[64];
			for (int y = 0; y < 8; y++)
			{
				for (int u = 0; u < 8; u++)
				{
					double sum = 0;
					for (int x = 0; x < 8; x++)
						sum += block[y * 8 + x] * Cos[x * 8 + u];
					tmp[y * 8 + u] = sum;
				}
			}
			int[] coeffs = new int[64];
			for (int u = 0; u < 8; u++)
			{
				for (int v = 0; v < 8; v++)
				{
					double sum = 0;
					for (int y = 0; y < 8; y++)
						sum += tmp[y * 8 + u] * Cos[y * 8 + v];
					double cu = u == 0 ? 1 / Math.Sqrt(2) : 1, cv = v == 0 ? 1 / Math.Sqrt(2) : 1;
					coeffs[v * 8 + u] = (int)Math.Round(0.25 * cu * cv * sum / quant[v * 8 + u]);
				}
			}

			int dc = coeffs[0];
			int diff = dc - lastDc;
			lastDc = dc;
			int size = Magnitude(diff);
			bw.Write(dcCodes[size], dcLengths[size]);
			if (size > 0)
				bw.Write(diff < 0 ? diff + (1 << size) - 1 : diff, size);

			int run = 0;
			for (int k = 1; k < 64; k++)
			{
				int ac = coeffs[ZigZag[k]];
				if (ac == 0)
				{
					run++;
					continue;
				}
				while (run > 15)
				{
					bw.Write(acCodes[0xF0], acLengths[0xF0]);
					run -= 16;
				}
				int acSize = Magnitude(ac);
				int symbol = (run << 4) | acSize;
				bw.Write(acCodes[symbol], acLengths[symbol]);
				bw.Write(ac < 0 ? ac + (1 << acSize) - 1 : ac, acSize);
				run = 0;
			}
			if (run > 0)
				bw.Write(acCodes[0x00], acLengths[0x00]);
		}

		static byte ToByte(float c)
		{
			return (byte)Math.Max(0, Math.Min(255, (int)Math.Round(c * 255f)));
		}

		public static byte[] Encode(Color[] pixels, int width, int height, int quality)
		{
			int[] lq = ScaleQuant(LumaQuant, quality);
			int[] cq = ScaleQuant(ChromaQuant, quality);
			MemoryStream s = new MemoryStream();
			s.WriteByte(0xFF);
			s.WriteByte(0xD8);
			WriteSegment(s, 0xE0, new byte[] { (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0 });

			MemoryStream dqt = new MemoryStream();
			dqt.WriteByte(0);
			for (int i = 0; i < 64; i++)
				dqt.WriteByte((byte)lq[ZigZag[i]]);
			dqt.WriteByte(1);
			for (int i = 0; i < 64; i++)
				dqt.WriteByte((byte)cq[ZigZag[i]]);
			WriteSegment(s, 0xDB, dqt.ToArray());

			WriteSegment(s, 0xC0, new byte[] {
				8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 3,
				1, 0x11, 0, 2, 0x11, 1, 3, 0x11, 1 });

			MemoryStream dht = new MemoryStream();
			WriteHuffmanTable(dht, 0x00, DcLumaBits, DcLumaVals);
			WriteHuffmanTable(dht, 0x10, AcLumaBits, AcLumaVals);
			WriteHuffmanTable(dht, 0x01, DcChromaBits, DcChromaVals);
			WriteHuffmanTable(dht, 0x11, AcChromaBits, AcChromaVals);
			WriteSegment(s, 0xC4, dht.ToArray());

			WriteSegment(s, 0xDA, new byte[] { 3, 1, 0x00, 2, 0x11, 3, 0x11, 0, 63, 0 });

			int[] dcLC, dcLL, acLC, acLL, dcCC, dcCL, acCC, acCL;
			BuildCodes(DcLumaBits, DcLumaVals, out dcLC, out dcLL);
			BuildCodes(AcLumaBits, AcLumaVals, out acLC, out acLL);
			BuildCodes(DcChromaBits, DcChromaVals, out dcCC, out dcCL);
			BuildCodes(AcChromaBits, AcChromaVals, out acCC, out acCL);

			BitWriter bw = new BitWriter(s);
			int lastY = 0, lastCb = 0, lastCr = 0;
			float[] by = new float[64], bcb = new float[64], bcr = new float[64];
			for (int top = 0; top < height; top += 8)
			{
				for (int left = 0; left < width; left += 8)
				{
					for (int y = 0; y < 8; y++)
					{
						// Unity's rows run bottom to top; JPEG's top to bottom. Edges repeat the last pixel.
						int py = height - 1 - Math.Min(top + y, height - 1);
						for (int x = 0; x < 8; x++)
						{
							int px = Math.Min(left + x, width - 1);
							Color c = pixels[py * width + px];
							float r = ToByte(c.r), g = ToByte(c.g), b = ToByte(c.b);
							by[y * 8 + x] = 0.299f * r + 0.587f * g + 0.114f * b - 128f;
							bcb[y * 8 + x] = -0.168736f * r - 0.331264f * g + 0.5f * b;
							bcr[y * 8 + x] = 0.5f * r - 0.418688f * g - 0.081312f * b;
						}
					}
					EncodeBlock(bw, by, lq, ref lastY, dcLC, dcLL, acLC, acLL);
					EncodeBlock(bw, bcb, cq, ref lastCb, dcCC, dcCL, acCC, acCL);
					EncodeBlock(bw, bcr, cq, ref lastCr, dcCC, dcCL, acCC, acCL);
				}
			}
			bw.Flush();
			s.WriteByte(0xFF);
			s.WriteByte(0xD9);
			return s.ToArray();
		}
	}
}
