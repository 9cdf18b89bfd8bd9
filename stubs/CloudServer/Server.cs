// Stand-in for the cloud services that the program talks to (regions, gateway, sign-in, polling).
// Not the real service: a small in-memory HTTP/1.1 and RFC 6455 websocket server on the loopback
// interface, started by tests and by runs on this machine. Each area registers its routes in its own file.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudServer
{
	public partial class CloudServer : IDisposable
	{
		/// <summary>
		/// Listens on the loopback address and, after Start, serves each accepted connection on its
		/// own background thread. Request.Read parses one HTTP/1.1 request: the query, headers and
		/// cookies, and a Content-Length or chunked body that is un-gzipped when so encoded. The
		/// first registered route whose method and path pattern match then fills the request's
		/// named path parameters. For a websocket route asked to upgrade, the handshake is answered
		/// and the handler keeps the connection; otherwise the handler's Response is written, a
		/// request with no matching handler gets 404, and a handler's exception becomes a 500
		/// carrying its message in JSON. Every written response says Connection: close, and the
		/// client is disposed once Serve returns.
		/// </summary>
		readonly TcpListener listener;
		readonly List<Route> routes = new List<Route>();
		readonly HashSet<string> knownUsers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		volatile bool running;

		/// <summary>Guards the in-memory state of every area.</summary>
		public readonly object Sync = new object();

		public CloudServer(int port = 0, IEnumerable<string> users = null)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			if (users != null)
				foreach (string user in users)
					knownUsers.Add(user);
			RegisterRegions();
			RegisterGateway();
			RegisterSignIn();
			RegisterPolling();
		}

		partial void RegisterRegions();
		partial void RegisterGateway();
		partial void RegisterSignIn();
		partial void RegisterPolling();

		public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;
		public string BaseUrl => "http://127.0.0.1:" + Port + "/";
		public string GatewayUrl => BaseUrl + "gateway/";
		public string AccountUrl => BaseUrl + "account/";
		public string PollingUrl => BaseUrl + "polling/";

		/// <summary>Users that may sign in (given on the command line or by a test).</summary>
		public ISet<string> KnownUsers => knownUsers;

		public CloudServer Start()
		{
			listener.Start();
			running = true;
			new Thread(AcceptLoop) { IsBackground = true, Name = "CloudServer" }.Start();
			return this;
		}

		public void Stop()
		{
			running = false;
			listener.Stop();
		}

		public void Dispose() => Stop();

		/// <summary>Registers a handler; a pattern is a path like "/gateway/courses/{courseId}/classes".</summary>
		public void Map(string method, string pattern, Func<Request, Response> handler) =>
			routes.Add(new Route(method, pattern, handler, null));

		/// <summary>Registers a websocket endpoint; the handler runs on the connection's own thread.</summary>
		public void MapWebSocket(string pattern, Action<Request, WebSocket> handler) =>
			routes.Add(new Route("GET", pattern, null, handler));

		void AcceptLoop()
		{
			while (running)
			{
				TcpClient client;
				try { client = listener.AcceptTcpClient(); }
				catch (Exception) { return; }
				new Thread(() => Serve(client)) { IsBackground = true }.Start();
			}
		}

		void Serve(TcpClient client)
		{
			using (client)
			{
				try
				{
					NetworkStream stream = client.GetStream();
					Request request = Request.Read(stream);
					if (request == null)
						return;
					Route route = null;
					foreach (Route candidate in routes)
						if (candidate.Match(request))
						{
							route = candidate;
							break;
						}
					if (route?.Socket != null && "websocket".Equals(request.Header("Upgrade"), StringComparison.OrdinalIgnoreCase))
					{
						WebSocket socket = WebSocket.Accept(stream, request);
						route.Socket(request, socket);
						return;
					}
					Response response;
					try
					{
						response = route?.Handler == null ? Response.Status(404, "{\"type\":\"NOT_FOUND\"}") : route.Handler(request);
					}
					catch (Exception e)
					{
						response = Response.Status(500, JsonConvert.SerializeObject(new { type = "UNKNOWN_ERROR", message = e.Message }));
					}
					response.Write(stream);
				}
				catch (IOException) { }
				catch (SocketException) { }
				catch (ObjectDisposedException) { }
			}
		}

		class Route
		{
			readonly string method;
			readonly Regex regex;
			public readonly Func<Request, Response> Handler;
			public readonly Action<Request, WebSocket> Socket;

			public Route(string method, string pattern, Func<Request, Response> handler, Action<Request, WebSocket> socket)
			{
				this.method = method;
				regex = new Regex("^" + Regex.Replace(Regex.Escape(pattern.TrimEnd('/')), @"\\\{(\w+)}", "(?<$1>[^/]+)") + "/?$", RegexOptions.IgnoreCase);
				Handler = handler;
				Socket = socket;
			}

			public bool Match(Request request)
			{
				if (!method.Equals(request.Method, StringComparison.OrdinalIgnoreCase))
					return false;
				Match m = regex.Match(request.Path);
				if (!m.Success)
					return false;
				foreach (string name in regex.GetGroupNames().Where(n => !char.IsDigit(n[0])))
					request.Params[name] = Uri.UnescapeDataString(m.Groups[name].Value);
				return true;
			}
		}
	}

	public class Request
	{
		public string Method;
		public string Path;
		public NameValueCollection Query = new NameValueCollection();
		public readonly Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public readonly Dictionary<string, string> Params = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		public readonly Dictionary<string, string> Cookies = new Dictionary<string, string>();
		/// <summary>The body, already un-gzipped where it came with Content-Encoding: gzip.</summary>
		public byte[] Body = new byte[0];
		/// <summary>The body as it came over the wire.</summary>
		public byte[] RawBody = new byte[0];

		public string Header(string name) => Headers.TryGetValue(name, out string value) ? value : null;
		public string Text => Encoding.UTF8.GetString(Body);
		public JObject Json => Body.Length == 0 ? new JObject() : JObject.Parse(Text);

		internal static Request Read(Stream stream)
		{
			string line = ReadLine(stream);
			if (string.IsNullOrEmpty(line))
				return null;
			string[] parts = line.Split(' ');
			Request request = new Request { Method = parts[0] };
			string target = parts.Length > 1 ? parts[1] : "/";
			int q = target.IndexOf('?');
			request.Path = q < 0 ? target : target.Substring(0, q);
			if (q >= 0)
				request.Query = System.Web.HttpUtility.ParseQueryString(target.Substring(q + 1));
			while (!string.IsNullOrEmpty(line = ReadLine(stream)))
			{
				int colon = line.IndexOf(':');
				if (colon > 0)
					request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
			}
			foreach (string cookie in (request.Header("Cookie") ?? "").Split(';'))
			{
				int eq = cookie.IndexOf('=');
				if (eq > 0)
					request.Cookies[cookie.Substring(0, eq).Trim()] = cookie.Substring(eq + 1).Trim();
			}
			if ("100-continue".Equals(request.Header("Expect"), StringComparison.OrdinalIgnoreCase))
			{
				byte[] go = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
				stream.Write(go, 0, go.Length);
			}
			MemoryStream body = new MemoryStream();
			if (int.TryParse(request.Header("Content-Length"), out int length))
				CopyExactly(stream, body, length);
			else if ("chunked".Equals(request.Header("Transfer-Encoding"), StringComparison.OrdinalIgnoreCase))
			{
				int size;
				while ((size = Convert.ToInt32(ReadLine(stream).Split(';')[0].Trim(), 16)) > 0)
				{
					CopyExactly(stream, body, size);
					ReadLine(stream);
				}
				ReadLine(stream);
			}
			request.RawBody = request.Body = body.ToArray();
			if ("gzip".Equals(request.Header("Content-Encoding"), StringComparison.OrdinalIgnoreCase) && request.RawBody.Length > 0)
				using (GZipStream gzip = new GZipStream(new MemoryStream(request.RawBody), CompressionMode.Decompress))
				using (MemoryStream plain = new MemoryStream())
				{
					gzip.CopyTo(plain);
					request.Body = plain.ToArray();
				}
			return request;
		}

		static void CopyExactly(Stream from, Stream to, int count)
		{
			byte[] buffer = new byte[8192];
			while (count > 0)
			{
				int read = from.Read(buffer, 0, Math.Min(buffer.Length, count));
				if (read <= 0)
					throw new IOException("connection closed");
				to.Write(buffer, 0, read);
				count -= read;
			}
		}

		internal static string ReadLine(Stream stream)
		{
			StringBuilder line = new StringBuilder();
			int b;
			while ((b = stream.ReadByte()) >= 0 && b != '\n')
				if (b != '\r')
					line.Append((char)b);
			return b < 0 && line.Length == 0 ? null : line.ToString();
		}
	}

	public class Response
	{
		public int StatusCode = 200;
		public string ContentType = "application/json";
		public byte[] Body = new byte[0];
		public readonly List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();

		public static Response Json(object value, int status = 200) =>
			Status(status, value is string s ? s : JsonConvert.SerializeObject(value));

		public static Response Status(int status, string body = "") =>
			new Response { StatusCode = status, Body = Encoding.UTF8.GetBytes(body ?? "") };

		public static Response Html(string html, int status = 200) =>
			new Response { StatusCode = status, ContentType = "text/html; charset=utf-8", Body = Encoding.UTF8.GetBytes(html) };

		public static Response Redirect(string location) =>
			new Response { StatusCode = 302, ContentType = "text/html" }.With("Location", location);

		public Response With(string header, string value)
		{
			Headers.Add(new KeyValuePair<string, string>(header, value));
			return this;
		}

		public Response SetCookie(string name, string value, string path = "/") =>
			With("Set-Cookie", name + "=" + value + "; Path=" + path);

		internal void Write(Stream stream)
		{
			StringBuilder head = new StringBuilder();
			head.Append("HTTP/1.1 ").Append(StatusCode).Append(' ').Append(Reason(StatusCode)).Append("\r\n");
			head.Append("Content-Type: ").Append(ContentType).Append("\r\n");
			head.Append("Content-Length: ").Append(Body.Length).Append("\r\n");
			head.Append("Connection: close\r\n");
			foreach (KeyValuePair<string, string> header in Headers)
				head.Append(header.Key).Append(": ").Append(header.Value).Append("\r\n");
			head.Append("\r\n");
			byte[] bytes = Encoding.ASCII.GetBytes(head.ToString());
			stream.Write(bytes, 0, bytes.Length);
			stream.Write(Body, 0, Body.Length);
			stream.Flush();
		}

		static string Reason(int status) =>
			status == 200 ? "OK" : status == 302 ? "Found" : status == 400 ? "Bad Request" : status == 401 ? "Unauthorized" :
			status == 403 ? "Forbidden" : status == 404 ? "Not Found" : status < 300 ? "OK" : "Error";
	}

	/// <summary>The server side of one RFC 6455 connection: text frames, ping, close.</summary>
	public class WebSocket
	{
		readonly Stream stream;
		readonly object sendLock = new object();
		public bool IsOpen { get; private set; } = true;

		WebSocket(Stream stream) { this.stream = stream; }

		internal static WebSocket Accept(Stream stream, Request request)
		{
			string accept;
			using (SHA1 sha = SHA1.Create())
				accept = Convert.ToBase64String(sha.ComputeHash(Encoding.ASCII.GetBytes(request.Header("Sec-WebSocket-Key") + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
			byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
			stream.Write(head, 0, head.Length);
			return new WebSocket(stream);
		}

		public void Send(string text) => SendFrame(0x1, Encoding.UTF8.GetBytes(text));

		/// <summary>Closes the connection with a close frame.</summary>
		public void Close()
		{
			if (!IsOpen)
				return;
			try { SendFrame(0x8, new byte[] { 0x03, 0xE8 }); } catch (Exception) { }
			IsOpen = false;
			stream.Close();
		}

		void SendFrame(int opcode, byte[] payload)
		{
			lock (sendLock)
			{
				MemoryStream frame = new MemoryStream();
				frame.WriteByte((byte)(0x80 | opcode));
				if (payload.Length < 126)
					frame.WriteByte((byte)payload.Length);
				else if (payload.Length <= ushort.MaxValue)
				{
					frame.WriteByte(126);
					frame.WriteByte((byte)(payload.Length >> 8));
					frame.WriteByte((byte)payload.Length);
				}
				else
				{
					frame.WriteByte(127);
					for (int shift = 56; shift >= 0; shift -= 8)
						frame.WriteByte((byte)((long)payload.Length >> shift));
				}
				frame.Write(payload, 0, payload.Length);
				byte[] bytes = frame.ToArray();
				stream.Write(bytes, 0, bytes.Length);
				stream.Flush();
			}
		}

		/// <summary>The next text message; null once the client closed the connection.</summary>
		public string Receive()
		{
			MemoryStream message = new MemoryStream();
			try
			{
				while (IsOpen)
				{
					int b0 = stream.ReadByte(), b1 = stream.ReadByte();
					if (b0 < 0 || b1 < 0)
						break;
					long length = b1 & 0x7F;
					if (length == 126)
						length = (stream.ReadByte() << 8) | stream.ReadByte();
					else if (length == 127)
					{
						length = 0;
						for (int i = 0; i < 8; i++)
							length = (length << 8) | (uint)stream.ReadByte();
					}
					byte[] mask = new byte[4];
					if ((b1 & 0x80) != 0)
						ReadExactly(mask);
					byte[] payload = new byte[length];
					ReadExactly(payload);
					if ((b1 & 0x80) != 0)
						for (int i = 0; i < payload.Length; i++)
							payload[i] ^= mask[i % 4];
					int opcode = b0 & 0x0F;
					if (opcode == 0x8)
					{
						Close();
						break;
					}
					if (opcode == 0x9)
					{
						SendFrame(0xA, payload);
						continue;
					}
					if (opcode == 0xA)
						continue;
					message.Write(payload, 0, payload.Length);
					if ((b0 & 0x80) != 0)
						return Encoding.UTF8.GetString(message.ToArray());
				}
			}
			catch (IOException) { }
			catch (ObjectDisposedException) { }
			IsOpen = false;
			return null;
		}

		void ReadExactly(byte[] buffer)
		{
			int offset = 0;
			while (offset < buffer.Length)
			{
				int read = stream.Read(buffer, offset, buffer.Length - offset);
				if (read <= 0)
					throw new IOException("connection closed");
				offset += read;
			}
		}
	}
}
