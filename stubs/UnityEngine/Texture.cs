// Stand-in for the Unity engine's textures, sprites, shaders and materials (UnityEngine.dll): pixels kept in memory.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		Color32[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		/// <summary>
		/// The format and mipmap arguments are ignored here, so every texture holds 32-bit RGBA
		/// pixels; Unity keeps the requested format.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			Resize(width, height);
		}

		void Resize(int w, int h)
		{
			width = w;
			height = h;
			pixels = new Color32[w * h];
		}

		public Color[] GetPixels()
		{
			return Array.ConvertAll(pixels, p => (Color)p);
		}

		public Color GetPixel(int x, int y)
		{
			// Out-of-range coordinates are always clamped to the edge here; Unity clamps or
			// repeats them according to the texture's wrap mode.
			return pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
		}

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			Color[] block = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
			{
				for (int i = 0; i < blockWidth; i++)
				{
					block[j * blockWidth + i] = pixels[(y + j) * width + x + i];
				}
			}
			return block;
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			for (int j = 0; j < blockHeight; j++)
			{
				for (int i = 0; i < blockWidth; i++)
				{
					pixels[(y + j) * width + x + i] = colors[j * blockWidth + i];
				}
			}
		}

		public Color32[] GetPixels32()
		{
			return (Color32[])pixels.Clone();
		}

		public void SetPixels(Color[] colors)
		{
			pixels = Array.ConvertAll(colors, c => (Color32)c);
		}

		public void SetPixels32(Color32[] colors)
		{
			pixels = (Color32[])colors.Clone();
		}

		/// <summary>
		/// Apply does nothing here because there is no GPU copy; in Unity it uploads the changed
		/// pixels.
		/// </summary>
		public void Apply(bool updateMipmaps = true)
		{
		}

		// Reads the screen: nothing is drawn, so the pixels come out black.
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
		{
			for (int y = 0; y < (int)source.height && destY + y < height; y++)
			{
				for (int x = 0; x < (int)source.width && destX + x < width; x++)
				{
					pixels[(destY + y) * width + destX + x] = new Color32(0, 0, 0, 255);
				}
			}
		}

		// Decodes a PNG or JPEG; Unity's rows go bottom-up.
		public bool LoadImage(byte[] data)
		{
			StbImageSharp.ImageResult image;
			try
			{
				image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
			}
			catch (Exception)
			{
				return false;
			}
			Resize(image.Width, image.Height);
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int i = ((height - 1 - y) * width + x) * 4;
					pixels[y * width + x] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
				}
			}
			return true;
		}

		public byte[] EncodeToPNG()
		{
			MemoryStream stream = new MemoryStream();
			new StbImageWriteSharp.ImageWriter().WritePng(TopDownBytes(), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
			return stream.ToArray();
		}

		public byte[] EncodeToJPG(int quality = 75)
		{
			MemoryStream stream = new MemoryStream();
			new StbImageWriteSharp.ImageWriter().WriteJpg(TopDownBytes(), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, quality);
			return stream.ToArray();
		}

		byte[] TopDownBytes()
		{
			byte[] data = new byte[width * height * 4];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					Color32 p = pixels[y * width + x];
					int i = ((height - 1 - y) * width + x) * 4;
					data[i] = p.r;
					data[i + 1] = p.g;
					data[i + 2] = p.b;
					data[i + 3] = p.a;
				}
			}
			return data;
		}
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
		}

		public static RenderTexture active { get; set; }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			// The pivot and pixelsPerUnit are ignored here; Unity's sprite keeps both.
			return new Sprite { texture = texture, rect = rect };
		}
	}

	public class Shader : Object
	{
		public static Shader Find(string name)
		{
			// Find never returns null here; Unity returns null for a shader name it cannot find.
			return new Shader { name = name };
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> properties = new Dictionary<string, object>();

		public Material(Shader shader)
		{
		}

		public void SetTexture(string name, Texture value)
		{
			properties[name] = value;
		}

		public void SetTextureOffset(string name, Vector2 value)
		{
			properties[name + "_ST_offset"] = value;
		}

		public void SetTextureScale(string name, Vector2 value)
		{
			properties[name + "_ST_scale"] = value;
		}
	}

	public class Mesh : Object
	{
	}
}
