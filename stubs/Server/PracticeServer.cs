/*
 * STAND-IN: the practice server, which can't be had here. It serves the mobile websocket on
 * 127.0.0.1 over TLS with a self-signed certificate made at start: wss://127.0.0.1:<port>/mobile is
 * the cloud endpoint, wss://127.0.0.1:<port>/staging/mobile the staging one. Each frame is an
 * FhMessage; PracticeStore answers it from the data loaded from the seed file. The websocket is
 * .NET's own (SslStream and WebSocket.CreateFromStream): WebSocketSharp's server drops a connection
 * whose first frame comes in before its open event has run (it calls Delegate.BeginInvoke, which
 * .NET does not support), and the app sends its first frame at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FhirHose;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
	public class PracticeServer
	{
		TcpListener Listener;
		X509Certificate2 Certificate;
		PracticeStore Store;
		readonly HashSet<TcpClient> Clients = new HashSet<TcpClient>();

		public int Port { get; private set; }
		public string CloudUrl { get { return "wss://127.0.0.1:" + Port + "/mobile"; } }
		public string StagingUrl { get { return "wss://127.0.0.1:" + Port + "/staging/mobile"; } }

		public static string DefaultSeedPath { get { return Path.Combine(AppContext.BaseDirectory, "seed.json"); } }

		/// <summary>Reads a seed file as the store keeps it: dates stay text, numbers with a point are decimals.</summary>
		public static JObject ReadSeed(string seedPath)
		{
			using (var reader = new JsonTextReader(new StreamReader(seedPath)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal })
				return JObject.Load(reader);
		}

		/// <summary>
		/// Loads the seed (the default one beside the program when seedPath is null) and starts
		/// listening on 127.0.0.1:port.
		/// </summary>
		public void Start(int port, string seedPath = null)
		{
			Port = port;
			Store = new PracticeStore(seedPath ?? DefaultSeedPath, new JObject { ["cloud"] = CloudUrl, ["staging"] = StagingUrl });
			Certificate = MakeCertificate();
			var listener = Listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Task.Run(async () =>
			{
				while (true)
				{
					TcpClient client;
					try { client = await listener.AcceptTcpClientAsync(); }
					catch (Exception) { return; }		// stopped
					lock (Clients)
						Clients.Add(client);
					_ = Task.Run(() => Serve(client));
				}
			});
		}

		/// <summary>
		/// Stops listening and drops every connection, as a server going down does.
		/// </summary>
		public void Stop()
		{
			if (Listener == null)
				return;
			Listener.Stop();
			Listener = null;
			lock (Clients)
			{
				foreach (var client in Clients)
					client.Close();
				Clients.Clear();
			}
		}

		/// <summary>
		/// A copy of everything the server holds for one practice (what requests have changed
		/// included), or null for an unknown key.
		/// </summary>
		public JObject GetPractice(string apiKey)
		{
			return Store.Snapshot(apiKey);
		}

		/// <summary>
		/// One connection: the TLS handshake, the websocket upgrade on /mobile or /staging/mobile,
		/// then each text message answered in turn until the client closes.
		/// </summary>
		async Task Serve(TcpClient client)
		{
			var store = Store;
			var session = new MobileSession();
			try
			{
				using (var ssl = new SslStream(client.GetStream()))
				{
					await ssl.AuthenticateAsServerAsync(Certificate, false, SslProtocols.Tls12, false);
					string path = null, key = null, line;
					while ((line = ReadLine(ssl)) != "")
					{
						if (path == null)
							path = line.Split(' ')[1];
						else if (line.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase))
							key = line.Substring(18).Trim();
					}
					session.Endpoint = path == "/mobile" ? "cloud" : path == "/staging/mobile" ? "staging" : null;
					if (session.Endpoint == null || key == null)
					{
						await ssl.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n\r\n"));
						return;
					}
					var accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
					await ssl.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n"));
					using (var socket = WebSocket.CreateFromStream(ssl, true, null, Timeout.InfiniteTimeSpan))
					{
						var buffer = new byte[65536];
						var message = new MemoryStream();
						while (true)
						{
							var r = await socket.ReceiveAsync(buffer, CancellationToken.None);
							if (r.MessageType == WebSocketMessageType.Close)
							{
								await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
								return;
							}
							message.Write(buffer, 0, r.Count);
							if (!r.EndOfMessage)
								continue;
							var text = Encoding.UTF8.GetString(message.ToArray());
							message.SetLength(0);
							if (r.MessageType != WebSocketMessageType.Text)
								continue;
							var reply = store.Handle(session, FhMessage.Deserilize(text)).Serialize();
							await socket.SendAsync(Encoding.UTF8.GetBytes(reply), WebSocketMessageType.Text, true, CancellationToken.None);
						}
					}
				}
			}
			catch (Exception) { }		// the client went away, or the server was stopped
			finally
			{
				store.DropLocks(session);
				lock (Clients)
					Clients.Remove(client);
				client.Close();
			}
		}

		/// <summary>One line of the upgrade request, without its CR LF.</summary>
		static string ReadLine(Stream stream)
		{
			var line = new StringBuilder();
			int b;
			while ((b = stream.ReadByte()) != '\n')
			{
				if (b < 0)
					throw new EndOfStreamException();
				if (b != '\r')
					line.Append((char)b);
			}
			return line.ToString();
		}

		static X509Certificate2 MakeCertificate()
		{
			using (var rsa = RSA.Create(2048))
			{
				var req = new CertificateRequest("CN=127.0.0.1", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				var san = new SubjectAlternativeNameBuilder();
				san.AddIpAddress(IPAddress.Loopback);
				san.AddDnsName("localhost");
				req.CertificateExtensions.Add(san.Build());
				using (var cert = req.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)))
					return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
			}
		}
	}

	/// <summary>
	/// One client socket: the endpoint it came in on, and after MOBILE.MSL.AUTH its practice, user
	/// and device.
	/// </summary>
	class MobileSession
	{
		static int LastId;
		internal string Endpoint;
		internal JObject Practice, User, Device;

		internal readonly string SessionId = Interlocked.Increment(ref LastId).ToString();
	}
}
