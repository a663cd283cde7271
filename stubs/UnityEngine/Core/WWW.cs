// Stand-in for Unity's UnityEngine.WWW and WWWForm: real HTTP with form encoding. Every http(s) request goes to the address that the
// setting GAME_SERVER_URL names (default http://127.0.0.1:5080/), keeping path and query, as a hosts file would; file:// reads local files.
// A request completes before the constructor returns; isDone turns true at the next frame, as no network answers within the frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		/// <summary>
		/// Redirects are not followed in this stub, while Unity's WWW follows them.
		/// </summary>
		static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false, AllowAutoRedirect = false }) { Timeout = TimeSpan.FromSeconds(15) };
		byte[] content = new byte[0];
		Texture2D textureValue;

		public string url { get; private set; }
		public string error { get; private set; }
		readonly int startFrame = Time.frameCount;
		// The answer is there at once, but as over a network it is reported done from the next frame on.
		public bool isDone { get { return Time.frameCount > startFrame; } }
		/// <summary>
		/// Progress is always 1 here; Unity reports download progress from 0 to 1.
		/// </summary>
		public float progress { get { return 1f; } }
		public Dictionary<string, string> responseHeaders { get; private set; }
		public byte[] bytes { get { return content; } }
		public string text { get { return Encoding.UTF8.GetString(content); } }
		public Texture2D texture
		{
			get
			{
				// The texture is made once and kept, unlike Unity, where each read allocates a new
				// Texture2D.
				if (textureValue == null)
				{
					textureValue = new Texture2D(2, 2);
					textureValue.LoadImage(content);
				}
				return textureValue;
			}
		}

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			responseHeaders = new Dictionary<string, string>();
			if (url.StartsWith("file://"))
			{
				string path = url.Substring("file://".Length);
				if (File.Exists(path)) content = File.ReadAllBytes(path);
				else error = "Couldn't open file " + path;
				return;
			}
			Send(postData, headers ?? new Dictionary<string, string>());
		}

		public static string ServerAddress
		{
			get
			{
				string address = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
				return string.IsNullOrEmpty(address) ? "http://127.0.0.1:5080/" : address;
			}
		}

		void Send(byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				Uri target = new Uri(new Uri(ServerAddress), new Uri(url).PathAndQuery);
				HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, target);
				if (postData != null)
				{
					request.Content = new ByteArrayContent(postData);
					request.Content.Headers.TryAddWithoutValidation("Content-Type", headers.ContainsKey("Content-Type") ? headers["Content-Type"] : "application/x-www-form-urlencoded");
				}
				foreach (KeyValuePair<string, string> header in headers.Where(h => h.Key != "Content-Type"))
					request.Headers.TryAddWithoutValidation(header.Key, header.Value);
				HttpResponseMessage response = client.Send(request);
				content = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
				foreach (var header in response.Headers.Concat(response.Content.Headers))
					responseHeaders[header.Key.ToUpperInvariant()] = string.Join(",", header.Value);
				if ((int)response.StatusCode >= 400) error = (int)response.StatusCode + " " + response.ReasonPhrase;
			}
			catch (Exception e)
			{
				error = e.Message;
			}
		}

		/// <summary>
		/// Spaces become %20 in this stub, while Unity's EscapeURL writes them as +.
		/// </summary>
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
		public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s.Replace('+', ' ')); }
		/// <summary>
		/// Dispose does nothing here; Unity's aborts the request and frees its resources.
		/// </summary>
		public void Dispose() { }
	}

	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public byte[] data { get { return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)))); } }
		public Dictionary<string, string> headers { get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; } }
	}
}
