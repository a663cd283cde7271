// Stand-in for Unity's UnityEngine.Application (an Android player; data under GAME_DATA_DIR) and UnityEngine.Debug (one line each to standard output).
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Application
	{
		static string dataPath;

		public static bool isEditor { get { return false; } }
		public static bool isWebPlayer { get { return false; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		/// <summary>
		/// A settable field here; Unity's is a read-only property reporting the device's network.
		/// </summary>
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static int targetFrameRate = -1;
		/// <summary>
		/// Fixed at 1.0; Unity reads it from the player settings.
		/// </summary>
		public static string version { get { return "1.0"; } }

		public static string persistentDataPath
		{
			get
			{
				if (dataPath == null)
				{
					dataPath = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
					if (string.IsNullOrEmpty(dataPath)) dataPath = Path.Combine(AppContext.BaseDirectory, "GameData");
					dataPath = Path.GetFullPath(dataPath);
					Directory.CreateDirectory(dataPath);
				}
				return dataPath;
			}
		}

		internal static void ResetDataPath() { dataPath = null; }

		public static string loadedLevelName { get { return SceneManager.GetActiveScene().name; } }
		/// <summary>
		/// Always 0; Unity gives the loaded level's build index.
		/// </summary>
		public static int loadedLevel { get { return 0; } }
		public static void LoadLevel(string name) { SceneManager.LoadScene(name); }
		/// <summary>
		/// Loads no scene, unlike Unity, which loads by build index.
		/// </summary>
		public static void LoadLevel(int index) { Debug.Log("[Scene] load by index " + index + " (no build list)"); }
		public static void LoadLevelAdditive(string name) { SceneManager.LoadScene(name, LoadSceneMode.Additive); }
		public static bool UnloadLevel(string name)
		{
			bool wasLoaded = SceneManager.GetSceneByName(name).IsValid();
			SceneManager.UnloadSceneAsync(name);
			return wasLoaded;
		}

		// Nothing is drawn: writes a blank (black) PNG of the screen's size times superSize, under persistentDataPath as on a phone.
		public static void CaptureScreenshot(string filename, int superSize = 0)
		{
			int width = Screen.width * Math.Max(superSize, 1), height = Screen.height * Math.Max(superSize, 1);
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
			byte[] header = new byte[13];
			BinaryPrimitives.WriteInt32BigEndian(header, width);
			BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
			header[8] = 8; // 8-bit grey, no interlace
			MemoryStream pixels = new MemoryStream();
			using (ZLibStream zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
				zlib.Write(new byte[(width + 1) * height]); // each row: filter 0, then black pixels
			WriteChunk(png, "IHDR", header);
			WriteChunk(png, "IDAT", pixels.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			File.WriteAllBytes(Path.Combine(persistentDataPath, filename), png.ToArray());
			Debug.Log("[Screen] screenshot " + filename + " " + width + "x" + height + " (nothing is drawn)");
		}

		static void WriteChunk(Stream png, string type, byte[] data)
		{
			byte[] chunk = new byte[data.Length + 12];
			BinaryPrimitives.WriteInt32BigEndian(chunk, data.Length);
			System.Text.Encoding.ASCII.GetBytes(type).CopyTo(chunk, 4);
			data.CopyTo(chunk, 8);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < chunk.Length - 4; i++)
			{
				crc ^= chunk[i];
				for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (0u - (crc & 1)));
			}
			BinaryPrimitives.WriteUInt32BigEndian(chunk.AsSpan(chunk.Length - 4), ~crc);
			png.Write(chunk);
		}

		public static void Quit() { PlayerLoop.Quit(); }
	}

	public static class Debug
	{
		/// <summary>
		/// Always false here; Unity reports whether the player is a development build.
		/// </summary>
		public static bool isDebugBuild { get { return false; } }

		static void Write(string prefix, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			Console.WriteLine(prefix + text.Replace("\r", "").Replace('\n', ' '));
		}
		public static void Log(object message) { Write("", message); }
		public static void Log(object message, Object context) { Write("", message); }
		public static void LogWarning(object message) { Write("Warning: ", message); }
		public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
		public static void LogError(object message) { Write("Error: ", message); }
		public static void LogError(object message, Object context) { Write("Error: ", message); }
		/// <summary>
		/// Prints only the type, message and first stack frame, where Unity logs the whole trace.
		/// </summary>
		public static void LogException(Exception exception)
		{
			string frame = exception.StackTrace == null ? "" : exception.StackTrace.Split('\n')[0].Trim();
			Write("Exception: ", exception.GetType().Name + ": " + exception.Message + " " + frame);
		}
	}
}
