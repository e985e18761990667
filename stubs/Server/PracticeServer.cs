/*
 * STAND-IN: the practice server, which can't be had here. It serves the mobile websocket on
 * 127.0.0.1 over TLS with a self-signed certificate made at start: wss://127.0.0.1:<port>/mobile is
 * the cloud endpoint, wss://127.0.0.1:<port>/staging/mobile the staging one. Each frame is an
 * FhMessage; PracticeStore answers it from the data loaded from the seed file.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using FhirHose;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Server
{
	public class PracticeServer
	{
		WebSocketServer Wss;
		PracticeStore Store;

		public int Port { get; private set; }
		public string CloudUrl { get { return "wss://127.0.0.1:" + Port + "/mobile"; } }
		public string StagingUrl { get { return "wss://127.0.0.1:" + Port + "/staging/mobile"; } }

		public static string DefaultSeedPath { get { return Path.Combine(AppContext.BaseDirectory, "seed.json"); } }

		/// <summary>
		/// Loads the seed (the default one beside the program when seedPath is null) and starts
		/// listening on 127.0.0.1:port.
		/// </summary>
		public void Start(int port, string seedPath = null)
		{
			Port = port;
			Store = new PracticeStore(seedPath ?? DefaultSeedPath, new JObject { ["cloud"] = CloudUrl, ["staging"] = StagingUrl });
			Wss = new WebSocketServer(IPAddress.Loopback, port, true);
			Wss.SslConfiguration.ServerCertificate = MakeCertificate();
			Wss.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
			Wss.Log.Level = LogLevel.Fatal;
			Wss.AddWebSocketService<MobileSession>("/mobile", m => { m.Store = Store; m.Endpoint = "cloud"; });
			Wss.AddWebSocketService<MobileSession>("/staging/mobile", m => { m.Store = Store; m.Endpoint = "staging"; });
			Wss.Start();
		}

		public void Stop()
		{
			if (Wss != null && Wss.IsListening)
				Wss.Stop();
			Wss = null;
		}

		/// <summary>
		/// A copy of everything the server holds for one practice (what requests have changed
		/// included), or null for an unknown key.
		/// </summary>
		public JObject GetPractice(string apiKey)
		{
			return Store.Snapshot(apiKey);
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
	class MobileSession : WebSocketBehavior
	{
		internal PracticeStore Store;
		internal string Endpoint;
		internal JObject Practice, User, Device;

		internal string SessionId { get { return ID; } }

		protected override void OnMessage(MessageEventArgs e)
		{
			if (!e.IsText)
				return;
			Send(Store.Handle(this, FhMessage.Deserilize(e.Data)).Serialize());
		}

		protected override void OnClose(CloseEventArgs e)
		{
			Store.DropLocks(this);
		}
	}
}
