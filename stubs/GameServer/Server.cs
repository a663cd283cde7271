// Stand-in game server: HTTP listener on 127.0.0.1, and the other hosts the game reads (web clock, URL shortening, images).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;

namespace GameServer
{
	/// <summary>
	/// One request as the handlers see it: path without the leading slash, query, form fields,
	/// headers (names lower case) and the raw body.
	/// </summary>
	internal class Request
	{
		public string Method;
		public string Path;
		public Dictionary<string, string> Query = new Dictionary<string, string>();
		public Dictionary<string, string> Form = new Dictionary<string, string>();
		public Dictionary<string, string> Headers = new Dictionary<string, string>();
		public string Body = string.Empty;

		public string Field(string name)
		{
			string value;
			return Form.TryGetValue(name, out value) ? value : null;
		}
	}

	/// <summary>
	/// The stand-in game server. Start(port) listens on http://127.0.0.1:port/ (port 0 picks a
	/// free one) until Stop or Dispose. All state is in memory and dies with the object.
	/// </summary>
	public class Server : IDisposable
	{
		// A blank 1x1 PNG; its text chunk keeps it above the 100 bytes that the avatar loader asks of an image.
		private static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAANnRFWHRDb21tZW50AEJsYW5rIHBsYWNlaG9sZGVyIGltYWdlIG9mIHRoZSBzdGFuZC1pbiBzZXJ2ZXIBvXr2AAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");

		private readonly HttpListener listener = new HttpListener();
		private readonly GameApi api = new GameApi();
		private readonly Dictionary<string, string> shortToLong = new Dictionary<string, string>();
		private readonly Dictionary<string, string> longToShort = new Dictionary<string, string>();
		private readonly object gate = new object();
		private Thread thread;

		public int Port { get; private set; }

		/// <summary>The base address, e.g. "http://127.0.0.1:5080/".</summary>
		public string Url
		{
			get { return "http://127.0.0.1:" + Port + "/"; }
		}

		public static Server Start(int port)
		{
			Server server = new Server();
			server.Port = port > 0 ? port : FreePort();
			server.listener.Prefixes.Add(server.Url);
			server.listener.Start();
			server.thread = new Thread(server.Loop);
			server.thread.IsBackground = true;
			server.thread.Name = "GameServer";
			server.thread.Start();
			return server;
		}

		public void Stop()
		{
			if (!listener.IsListening)
				return;
			listener.Stop();
			listener.Close();
			if (thread != null && thread != Thread.CurrentThread)
				thread.Join(2000);
		}

		public void Dispose()
		{
			Stop();
		}

		private static int FreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint) probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		private void Loop()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}

				try
				{
					lock (gate)
						Handle(context);
				}
				catch (Exception e)
				{
					Console.WriteLine("[GameServer] " + context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " -> error " + e.Message);
					try
					{
						context.Response.StatusCode = 500;
						context.Response.Close();
					}
					catch (Exception)
					{
					}
				}
			}
		}

		private void Handle(HttpListenerContext context)
		{
			HttpListenerRequest http = context.Request;
			Request request = new Request();
			request.Method = http.HttpMethod;
			request.Path = http.Url.AbsolutePath.Trim('/');
			ParsePairs(http.Url.Query.TrimStart('?'), request.Query);
			foreach (string name in http.Headers.AllKeys)
				request.Headers[name.ToLowerInvariant()] = http.Headers[name];
			using (StreamReader reader = new StreamReader(http.InputStream, Encoding.UTF8))
				request.Body = reader.ReadToEnd();
			if (http.ContentType == null || http.ContentType.StartsWith("application/x-www-form-urlencoded"))
				ParsePairs(request.Body, request.Form);

			string outcome;
			HttpListenerResponse response = context.Response;
			string lowerPath = request.Path.ToLowerInvariant();
			if (lowerPath == "actualtime.cgi")
			{
				// The web clock: microseconds since 1970 in the time attribute.
				long micros = (DateTime.UtcNow - DateTime.UnixEpoch).Ticks / 10;
				Write(response, "text/xml", "<timestamp time=\"" + micros + "\" delay=\"0\"/>");
				outcome = "clock";
			}
			else if (lowerPath == "v3/shorten")
			{
				string shortUrl = Shorten(Get(request.Query, "longUrl"));
				if (Get(request.Query, "format") == "txt")
					Write(response, "text/plain", shortUrl);
				else
					Write(response, "application/json", new JsonObject { ["status_code"] = 200, ["status_txt"] = "OK", ["data"] = new JsonObject { ["url"] = shortUrl, ["long_url"] = Get(request.Query, "longUrl") } }.ToJsonString(GameApi.JsonOptions));
				outcome = "short link " + shortUrl;
			}
			else if (lowerPath == "urlshortener/v1/url")
			{
				// The body is {'longUrl':'...'} with single quotes, so it is read by pattern, not as JSON.
				Match found = Regex.Match(request.Body, "longUrl['\"]?\\s*:\\s*['\"](.*)['\"]\\s*}", RegexOptions.Singleline);
				string longUrl = found.Success ? found.Groups[1].Value : string.Empty;
				string shortUrl = Shorten(longUrl);
				Write(response, "application/json", new JsonObject { ["kind"] = "urlshortener#url", ["id"] = shortUrl, ["longUrl"] = longUrl }.ToJsonString(GameApi.JsonOptions));
				outcome = "short link " + shortUrl;
			}
			else if (lowerPath.StartsWith("s/") && shortToLong.ContainsKey(request.Path.Substring(2)))
			{
				response.StatusCode = 302;
				response.RedirectLocation = shortToLong[request.Path.Substring(2)];
				response.Close();
				outcome = "redirect " + response.RedirectLocation;
			}
			else if (IsImagePath(lowerPath))
			{
				response.ContentType = "image/png";
				response.ContentLength64 = BlankPng.Length;
				response.OutputStream.Write(BlankPng, 0, BlankPng.Length);
				response.Close();
				outcome = "image";
			}
			else
			{
				JsonObject reply = api.Answer(request);
				Write(response, "application/json", reply.ToJsonString(GameApi.JsonOptions));
				outcome = ((Status) (int) reply["status"]).ToString();
			}
			Console.WriteLine("[GameServer] " + request.Method + " /" + request.Path + " -> " + outcome);
		}

		private static bool IsImagePath(string path)
		{
			string[] endings = { ".png", ".jpg", ".jpeg", ".gif", ".bmp", "/picture" };
			foreach (string ending in endings)
			{
				if (path.EndsWith(ending))
					return true;
			}
			return path == "picture";
		}

		/// <summary>
		/// Gives the same short link for the same long URL; codes count up in base 36.
		/// </summary>
		private string Shorten(string longUrl)
		{
			string code;
			if (!longToShort.TryGetValue(longUrl, out code))
			{
				int number = shortToLong.Count + 1;
				code = string.Empty;
				const string digits = "0123456789abcdefghijklmnopqrstuvwxyz";
				while (number > 0)
				{
					code = digits[number % 36] + code;
					number /= 36;
				}
				code = "l" + code;
				longToShort[longUrl] = code;
				shortToLong[code] = longUrl;
			}
			return Url + "s/" + code;
		}

		private static string Get(Dictionary<string, string> pairs, string name)
		{
			string value;
			return pairs.TryGetValue(name, out value) ? value : string.Empty;
		}

		private static void ParsePairs(string text, Dictionary<string, string> into)
		{
			foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int equals = pair.IndexOf('=');
				string name = equals < 0 ? pair : pair.Substring(0, equals);
				string value = equals < 0 ? string.Empty : pair.Substring(equals + 1);
				into[Unescape(name)] = Unescape(value);
			}
		}

		private static string Unescape(string text)
		{
			return Uri.UnescapeDataString(text.Replace('+', ' '));
		}

		private static void Write(HttpListenerResponse response, string contentType, string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			response.ContentType = contentType + "; charset=utf-8";
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.Close();
		}
	}
}
