// Stand-in for Unity's UnityEngine.Texture, Texture2D and Sprite (image size and encoded bytes; nothing is drawn).
namespace UnityEngine
{
	public class Texture : Object
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public class Texture2D : Texture
	{
		// The encoded image last loaded.
		public byte[] data;

		public Texture2D()
			: this(2, 2)
		{
		}

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		// Keeps the encoded image and takes its size from a PNG or JPEG header.
		public bool LoadImage(byte[] bytes)
		{
			if (bytes == null || bytes.Length < 24)
			{
				return false;
			}
			int w;
			int h;
			if (!ReadSize(bytes, out w, out h))
			{
				return false;
			}
			data = (byte[])bytes.Clone();
			width = w;
			height = h;
			return true;
		}

		private static int BigEndian(byte[] b, int at, int count)
		{
			int value = 0;
			for (int i = 0; i < count; i++)
			{
				value = (value << 8) | b[at + i];
			}
			return value;
		}

		private static bool ReadSize(byte[] b, out int w, out int h)
		{
			w = 0;
			h = 0;
			if (b[0] == 0x89 && b[1] == (byte)'P' && b[2] == (byte)'N' && b[3] == (byte)'G')
			{
				w = BigEndian(b, 16, 4);
				h = BigEndian(b, 20, 4);
				return true;
			}
			if (b[0] != 0xFF || b[1] != 0xD8)
			{
				return false;
			}
			// JPEG: walk the segments to the frame header (SOF0..SOF15 except DHT, JPG, DAC).
			int at = 2;
			while (at + 9 < b.Length && b[at] == 0xFF)
			{
				int marker = b[at + 1];
				if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
				{
					h = BigEndian(b, at + 5, 2);
					w = BigEndian(b, at + 7, 2);
					return true;
				}
				at += 2 + BigEndian(b, at + 2, 2);
			}
			return false;
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture;
		public Rect rect;
		public Vector2 pivot;

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			Sprite sprite = new Sprite();
			sprite.texture = texture;
			sprite.rect = rect;
			sprite.pivot = new Vector2(rect.width * pivot.x, rect.height * pivot.y);
			return sprite;
		}
	}
}
