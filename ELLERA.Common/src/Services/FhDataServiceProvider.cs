/*
 * Sends the practice-data requests as request/reply messages over one websocket. Each public call
 * builds an FhMessage with a message type and its arguments, sends it, and waits for the reply
 * whose Id matches. Each outgoing request registers a callback in PendingRequests, keyed by
 * message Id. Sock_OnMessage completes that callback, and Sock_OnClose fails every remaining one
 * with a CONNECTION error. ConnectAsync and CloseAsync wait on semaphores that the socket's open
 * and close events release. A successful login stores the credentials so that later calls through
 * Try can reconnect and log in again on their own. An api key starting with "T" selects the
 * staging endpoint; any other key selects the cloud endpoint.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Timers;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Pluto.Core;
using ELLERA.Common.Models;
using FhirHose;
using MSLService;
using ELLERA.Common.Helpers;
using WebSocketSharp;

namespace ELLERA.Common.Services
{
	/// <summary>
	/// Holds at most one socket at a time. The fields below are shared between async callers and
	/// the socket's event threads.
	/// </summary>
	public class FhDataServiceProvider : IDataServiceProvider, IDisposable
	{
		#region Private Fields

		/// <summary>
		/// Upper bound on WRONGONE redirects that LoginToPracticeAsync follows before it gives up.
		/// </summary>
		private const int MAX_WRONGONE_RETRIES = 10;

		/// <summary>
		/// Maps a request Id to the callback that receives its reply. Every access locks the
		/// dictionary itself, because socket events arrive on other threads.
		/// </summary>
		private Dictionary<long, Action<FhMessage>> PendingRequests = new Dictionary<long, Action<FhMessage>>();
		// The environment variables ELLERA_CLOUD_URL and ELLERA_STAGING_URL point the endpoints elsewhere.
		static string CLOUD_URL => Environment.GetEnvironmentVariable("ELLERA_CLOUD_URL") ?? "wss://cloud.example/mobile";
		static string STAGING_URL => Environment.GetEnvironmentVariable("ELLERA_STAGING_URL") ?? "wss://staging.example/mobile";

		/// <summary>
		/// Single wait limit used for the open handshake, for each reply and for the close
		/// handshake.
		/// </summary>
		const int REPLY_TIMEOUT_MS = 15000;
		
		WebSocket Sock;

		/// <summary>
		/// Remembered after a successful login so CheckConnectionAsync can log in again when the
		/// socket has dropped. UserApiKey is also set directly by ValidateAPICodeAsync and
		/// GetHostVersionAsync.
		/// </summary>
		string UserApiKey = null;
		string Id1 = null, _Id2 = null;

		/// <summary>
		/// Id2 is stored only as passed through PlutoDatabase.Fry with true. The getter reverses it
		/// with Fry and false.
		/// </summary>
		string Id2
		{
			get { return PlutoDatabase.Fry(_Id2, false); }
			set { _Id2 = PlutoDatabase.Fry(value, true); }
		}

		SemaphoreSlim ConnectSem = new SemaphoreSlim(0, int.MaxValue);		// for Sock_OnConnect to release the Connect
		SemaphoreSlim CloseSem = new SemaphoreSlim(0, int.MaxValue);        // for Sock_OnClose to release the Close Wait
		SemaphoreSlim ConnectLock = new SemaphoreSlim(1);					// interlocks connections to only one at a time
		/// <summary>
		/// Number of ConnectAsync callers blocked on ConnectSem, so that OnOpen and OnClose release
		/// that many.
		/// </summary>
		volatile int OpenWaiterCount = 0;
		volatile int CloseWaiterCount = 0;
		MobileDeviceData DevData;
		/// <summary>
		/// Created once, after the first successful PING. It fires once per interval (AutoReset is
		/// false). Every SendReceiveAsync restarts it, including the ping it sends itself, so a
		/// keep-alive ping goes out only after a full interval with no traffic.
		/// </summary>
		System.Timers.Timer IdleTimer;
		/// <summary>
		/// True when the current socket was opened against the staging url. CheckConnectionAsync
		/// compares it with the api key prefix.
		/// </summary>
		bool IsStaging = false;

		#endregion Private Fields

		#region Constructors

		/// <summary>
		/// DevData is sent with every MOBILE.MSL.AUTH request. No connection is opened until the
		/// first call.
		/// </summary>
		public FhDataServiceProvider(MSLService.MobileDeviceData devData)
		{
			DevData = devData;
		}

		/// <summary>
		/// Disposes the semaphores and the idle timer. The null check on ConnectSem makes a second
		/// call do nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (ConnectSem != null)
				{
					if (Sock != null)
						Sock.Close();

					ConnectSem.Dispose();
					CloseSem.Dispose();
					ConnectLock.Dispose();

					ConnectSem = CloseSem = null;
					ConnectLock = null;

					if (IdleTimer != null)
						IdleTimer.Dispose();
				}
			}
		}
		public void Dispose()
		{
			// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion Constructors

		#region Private Methods

		/// <summary>
		/// Passes connection checks through ConnectLock one at a time, so concurrent calls never
		/// open two sockets. With login true, a missing or non-open socket is replaced by a full
		/// LoginToPracticeAsync using the stored credentials. With login false, only a raw connect
		/// is made, choosing staging when the key starts with "T". Returns null on success, or a
		/// message meant for the user.
		/// </summary>
		async Task<string> CheckConnectionAsync(bool login)
		{
			await ConnectLock.WaitAsync();
			try
			{
				if (Sock == null || Sock.ReadyState != WebSocketState.Open)
				{
					if (login)
					{
						// LoginToPracticeAsync reaches the socket through CloseAsync, ConnectAsync
						// and SendReceiveAsync, none of which take ConnectLock. Holding the lock
						// here therefore cannot block on itself.
						var res = await LoginToPracticeAsync(UserApiKey, Id1, Id2, false);
						if (res.IsError)
							return res.ErrorMsg;
					}
					else
					{
						if (UserApiKey != null && UserApiKey.StartsWith("T"))
						{
							IsStaging = true;
							return await ConnectAsync(STAGING_URL);
						}

						IsStaging = false;
						return await ConnectAsync(CLOUD_URL);
					}
				}
				else
				{
					// Ensure the connection url (staging vs. cloud) agrees with the current credentials
					if (!IsStaging && UserApiKey != null && UserApiKey.StartsWith("T"))
					{
						// Closing the old socket makes its OnClose fail any requests still pending
						// on it before the socket is reopened at the other url.
						Sock.Close();
						IsStaging = true;
						return await ConnectAsync(STAGING_URL);
					}
					if (IsStaging && UserApiKey != null && !UserApiKey.StartsWith("T"))
					{
						Sock.Close();
						IsStaging = false;
						return await ConnectAsync(CLOUD_URL);
					}
					return null;
				}

				return null;
			}
			finally
			{
				ConnectLock.Release();
			}
		}

		/// <summary>
		/// Opens a new socket to url and waits for the handshake; it returns null at once if the
		/// current socket is already open. The new WebSocket replaces Sock. Its handlers, deflate
		/// compression, wait time, TLS 1.2 and the platform proxy are all applied before Connect.
		/// Any exception becomes a "Connection failed" message instead of propagating.
		/// </summary>
		async Task<string> ConnectAsync(string url)
		{
			if (Sock != null && Sock.ReadyState == WebSocketState.Open)
				return null;

			try
			{
				Sock = new WebSocket(url);
				Sock.OnOpen += Sock_OnOpen;
				Sock.OnClose += Sock_OnClose;
				Sock.OnError += Sock_OnError;
				Sock.OnMessage += Sock_OnMessage;

				Sock.Compression = CompressionMethod.Deflate;

				Sock.WaitTime = TimeSpan.FromSeconds(10);			// Sock connection timeout is 10 sec instead of 5
				Sock.SslConfiguration.EnabledSslProtocols = System.Security.Authentication.SslProtocols.Tls12;

				// setup proxy details
				string proxyAddr = PlatformUtil.GetProxyAddress();
				int proxyPort = PlatformUtil.GetProxyPort();
				// An empty address means no proxy. A proxy whose port is reported as 0 is reached
				// on port 80.
				if (proxyAddr != "")
				{
					if (proxyPort == 0)
						proxyPort = 80;
					Sock.SetProxy(String.Format("http://{0}:{1}", proxyAddr, proxyPort), "", "");
				}

				// Counted before Connect, so whichever of OnOpen or OnClose fires finds this
				// waiter to release.
				OpenWaiterCount++;
				Sock.Connect();
				if (!await ConnectSem.WaitAsync(REPLY_TIMEOUT_MS))
				{
					return "Unable to connect to the server.  Please make sure you are connected to the Internet.";
				}

				// OnClose also releases ConnectSem, so a successful wait does not prove the socket
				// opened. This state check separates a failed handshake from a good one.
				if (Sock.ReadyState != WebSocketState.Open)
				{
					return "Connection failed.  Please make sure you are connected to the Internet.";
				}

				// The PING and the timer are set up once per provider. Later reconnects only
				// restart the existing timer.
				if (IdleTimer == null)
				{
					var pingReq = FhMessage.MakeRequest("PING");

					var res = await SendReceiveAsync(pingReq);
					if (res.Type != "OK")
						return "The server is not responding.  Please make sure you are connected to the Internet.\r\n\r\n" + res.ErrMessage;

					int pingIntervalSecs = res.GetArg<int>(0);

					IdleTimer = new System.Timers.Timer();
					IdleTimer.AutoReset = false;
					// The server sets the keep-alive period: a reply argument of 30 gives 30000
					// ms.
					IdleTimer.Interval = pingIntervalSecs * 1000;
					IdleTimer.Elapsed += async (s, a) =>
					{
						// The same request object is reused for every ping, so it takes a fresh Id
						// each time. SendReceiveAsync throws when an Id is still in
						// PendingRequests.
						try
						{
							pingReq.AllocNewId();
							var res2 = await SendReceiveAsync(pingReq);
							// A failed or timed-out ping closes the socket. The next call through Try
							// then reconnects and logs in again.
							if (res2.Type != "OK")
								await CloseAsync("ping failed");
						}
						catch { }
					};
				}

				if (IdleTimer != null)
					IdleTimer.Start();
				return null;
			}
			catch (Exception ex)
			{
				return "Connection failed: " + ex.Message;
			}
		}

		/// <summary>
		/// Runs on the socket's thread for each incoming frame. The reply's callback is found and
		/// removed under the lock, then invoked outside it, so a slow callback does not hold up
		/// other senders. Replies whose Id is not pending are dropped.
		/// </summary>
		void Sock_OnMessage(object sender, MessageEventArgs e)
		{
			// find the request message with the same ID we just received, in order to process the received message

			var res = FhMessage.Deserilize(e.Data);

			Action<FhMessage> cb = null;
			lock (PendingRequests)
			{
				if (PendingRequests.ContainsKey(res.Id))
				{
					cb = PendingRequests[res.Id];
					PendingRequests.Remove(res.Id);
				}
			}

			if (cb != null)
				cb(res);
		}

		/// <summary>
		/// Builds one reason from the error text and any exception text, e.g. "socket error:a:b",
		/// then closes the socket. The resulting OnClose fails all pending requests.
		/// </summary>
		async void Sock_OnError(object sender, WebSocketSharp.ErrorEventArgs e)
		{
			string message = "socket error";
			if (!String.IsNullOrWhiteSpace(e.Message))
				message += ":" + e.Message;
			if (e.Exception != null && !String.IsNullOrWhiteSpace(e.Exception.Message))
				message += ":" + e.Exception.Message;


			await CloseAsync(message);
		}

		/// <summary>
		/// Stops the idle timer, then fails every pending request with a CONNECTION error so that
		/// no caller has to wait out its full timeout. Each entry is removed under the lock but its
		/// callback runs outside it. An exception thrown by one callback does not stop the flush.
		/// </summary>
		void Sock_OnClose(object sender, CloseEventArgs e)
		{
			// flush out all pending requests
			if (IdleTimer != null)
				IdleTimer.Stop();

			while (true)
			{
				KeyValuePair<long, Action<FhMessage>> req;
				lock (PendingRequests)
				{
					if (PendingRequests.Count == 0)
						break;

					req = PendingRequests.First();
					PendingRequests.Remove(req.Key);
				}

				string errMsg = "The connection to the server was lost";
				var errMessage = FhMessage.MakeError(req.Key, "T", "CONNECTION", errMsg);

				try { req.Value(errMessage); }
				catch { }     // ignore exception and continue flushing
			}

			// release the connecting/closing thread if it is waiting
			var ws = OpenWaiterCount - ConnectSem.CurrentCount;       // CurrentCount should be zero, but just in case somehow it's not (i.e. indicates thread has already been released), we just check for count to avoid App crash.
			// Releases only the shortfall. For example, 2 waiters with CurrentCount 0 release 2;
			// if CurrentCount is already 1, only 1 more is released.
			if (ws > 0)
			{
				ConnectSem.Release(ws);
				OpenWaiterCount -= ws;
			}

			// Same accounting for CloseAsync callers, so a close finishes as soon as the socket
			// reports it rather than after the full wait.
			var cs = CloseWaiterCount - CloseSem.CurrentCount;
			if (cs > 0)
			{
				CloseSem.Release(cs);
				CloseWaiterCount -= cs;
			}
		}

		/// <summary>
		/// Wakes any ConnectAsync waiting on the handshake by topping ConnectSem up to
		/// OpenWaiterCount.
		/// </summary>
		void Sock_OnOpen(object sender, EventArgs e)
		{
			if (ConnectSem.CurrentCount < OpenWaiterCount)
				ConnectSem.Release(OpenWaiterCount - ConnectSem.CurrentCount);
		}

		/// <summary>
		/// Sends one request and waits for its reply. A private semaphore is released by the
		/// callback stored in PendingRequests. That callback may fire from Sock_OnMessage or from
		/// Sock_OnClose's flush, possibly after this method has returned. semLock and semDisposed
		/// keep such a late callback from releasing a disposed semaphore.
		/// </summary>
		async Task<FhMessage> SendReceiveAsync(FhMessage req)
		{
			// Every outgoing message pushes the next idle ping a full interval away.
			if (IdleTimer != null)
			{
				IdleTimer.Stop();
				IdleTimer.Start();
			}

			object semLock = new object();
			bool semDisposed = false;
			var sem = new SemaphoreSlim(0, 1);
			try
			{
				FhMessage res = null;
				lock (PendingRequests)
				{
					if (PendingRequests.ContainsKey(req.Id))
						throw new ArgumentException("FhDataServiceProvider:SendReceiveAsync - Message ID is not unique");

					PendingRequests.Add(req.Id, (res2) => {
						res = res2;
						lock (semLock)
						{
							if (!semDisposed)
								sem.Release();
						}
					});
				}

				// The callback is registered before Send, so even an immediate reply finds it.
				Sock.Send(req.Serialize());

				bool entered = await sem.WaitAsync(REPLY_TIMEOUT_MS);
				if (!entered)
				{
					// A timeout is returned as an error message with code TIMEOUT. Try and
					// LoginToPracticeAsync respond to it by closing the socket and retrying once.
					return FhMessage.MakeError(req.Id, "T", "TIMEOUT", "{0}", "Timeout waiting for a reply from the server");
				}
				else
				{
					return res;
				}
			}
			finally
			{
				lock (semLock)
				{
					sem.Dispose();
					semDisposed = true;
				}
			}
		}

		/// <summary>
		/// Closes a connecting or open socket with normal status and "app:" before the reason, then
		/// waits for OnClose to release CloseSem. It returns at once for a null socket, a closed
		/// one or one that is already closing.
		/// </summary>
		public async Task CloseAsync(string reason)
		{
			if (Sock == null || Sock.ReadyState == WebSocketState.Closed)
				return;

			// only close the socket if it either is opening or is open
			if (Sock.ReadyState == WebSocketState.Connecting || Sock.ReadyState == WebSocketState.Open)
			{
				CloseWaiterCount++;
				Sock.Close(CloseStatusCode.Normal, "app:" + reason);
				await CloseSem.WaitAsync(REPLY_TIMEOUT_MS);
			}
		}

		/// <summary>
		/// Throws until UserApiKey has been set by a login, ValidateAPICodeAsync or
		/// GetHostVersionAsync.
		/// </summary>
		public string GetApiKey()
		{
			if (String.IsNullOrEmpty(UserApiKey))
				throw new Exception("FhDataServiceProvider:GetApiKey - not logged in");

			return UserApiKey;
		}

		/// <summary>
		/// Core path for the public calls, with at most two attempts. Each attempt makes sure there
		/// is a logged-in connection, builds a request of msgType with args in order, and sends it.
		/// A TIMEOUT reply or an exception while sending closes the socket, so the next attempt
		/// reconnects and logs in again. Connection and unexpected errors come back as error
		/// messages with Id -1 and category "P" rather than as exceptions.
		/// </summary>
		async Task<FhMessage> Try(string msgType, params object[] args)
		{
			try
			{
				{
					FhMessage res = null;

					for (int i = 0; i < 2; i++)
					{
						var err = await CheckConnectionAsync(true);
						if (err != null)
							return FhMessage.MakeError(-1, "P", "CONNECTION", "{0}", err);

						// Building a new request each attempt gives the retry a fresh Id.
						var req = FhMessage.MakeRequest(msgType);
						foreach (var x in args)
							req.PushArg(x);

						try
						{
							res = await SendReceiveAsync(req);
							if (res.ErrCode == "TIMEOUT")
							{
								await CloseAsync("response timeout");
								continue;
							}
							break;
						}
						catch (Exception ex)
						{
							await CloseAsync(msgType + " -> " + ex.Message);
						}
					}

					if (res == null)
						return FhMessage.MakeError(-1, "P", "CONNECTION", "{0}", "The connection to the server was lost");
					return res;
				}
			}
			catch (Exception ex) { return FhMessage.MakeError(-1, "P", ex.GetType().Name, "{0}", ex.Message); }

		}

		/// <summary>
		/// Lets the one-line public calls return the first reply argument as T.
		/// </summary>
		async Task<DataServiceResult<T>> Try<T>(string msgType, params object[] args)
		{
			var result = await Try(msgType, args);
			return MakeResult<T>(result);
		}

		/// <summary>
		/// A reply with no ErrCode is a success, and its argument 0 is read as T. Otherwise the
		/// error code and message are carried into a failed result.
		/// </summary>
		DataServiceResult<T> MakeResult<T>(FhMessage res)
		{
			if (res.ErrCode == null)
				return new DataServiceResult<T>(res.GetArg<T>(0));
			else
				return new DataServiceResult<T>(res.ErrCode, res.ErrMessage);
		}

		#endregion Private Methods

		#region Public Methods

		/// <summary>
		/// Set from reply argument 1 on each successful login, or null when the server sends only
		/// one argument. The superbill calls check its ServiceVersion.
		/// </summary>
		private HostInfo _HostInfo = null;			// will be populated on Login
		public HostInfo HostInfo { get { return _HostInfo; } }

		/// <summary>
		/// Authenticates with the key, both ids, the device data and the logEvent flag. The url
		/// starts from the key prefix. A WRONGONE reply may carry another url in its error data;
		/// the socket is then closed, the request gets a new Id, and the next round connects there,
		/// up to MAX_WRONGONE_RETRIES rounds. Within a round, one TIMEOUT leads to a close and a
		/// second try. On OK the credentials are stored, and a User is built from reply argument 0
		/// with id1 as the user name.
		/// </summary>
		public async Task<DataServiceResult<User>> LoginToPracticeAsync(string apiKey, string id1, string id2, bool logEvent)
		{
			var req = FhMessage.MakeRequest("MOBILE.MSL.AUTH");
			req.PushArg(apiKey);
			req.PushArg(id1);
			req.PushArg(id2);
			req.PushArg(DevData);
			req.PushArg(logEvent);
			IsStaging = apiKey.StartsWith("T");
			string url = IsStaging ? STAGING_URL : CLOUD_URL;

			for (int i = 0; i < MAX_WRONGONE_RETRIES; i++)
			{
				FhMessage res = null;

				for (int attempts = 0; attempts < 2; attempts++)
				{
					if (Sock == null || Sock.ReadyState != WebSocketState.Open)
					{
						// Shuts down any half-open or closing socket before ConnectAsync replaces
						// Sock.
						await CloseAsync("reset for login");

						string err = await ConnectAsync(url);
						if (err != null)
							return new DataServiceResult<User>("CONNECT", err);
					}

					res = await SendReceiveAsync(req);
					if (res.ErrCode == "TIMEOUT")
					{
						await CloseAsync("connect timeout");
						continue;
					}
					else
						break;
				}

				if (res.Type == "OK")
				{
					// Stored only on success, so a failed login keeps the earlier credentials for
					// reconnects.
					UserApiKey = apiKey;
					Id1 = id1;
					Id2 = id2;

					_HostInfo = res.ArgCount > 1 ? res.GetArg<HostInfo>(1) : null;
					return new DataServiceResult<User>(new User {
						FirstName = "",
						LastName = "",
						PreferredName = res.GetArg<string>(0),
						UserName = id1
					});
				}
				else if (res.ErrCode == "WRONGONE")
				{
					req.AllocNewId();
					if (res.ErrDataCt > 0)
						url = (string)res.ErrData(0);
					Sock.Close();
				}
				else
				{
					Sock.Close();
					return MakeResult<User>(res);
				}
			}
			return new DataServiceResult<User>("WRONGONE", "Unable to locate practice connection");
		}

		/// <summary>
		/// Registers this client with the api code. UserApiKey is set first so that the connection
		/// check picks the endpoint from it without logging in. Because the socket is then open,
		/// Try's own check does not attempt a login. Reply argument 0 is checked by
		/// ValidateSystemVersion; a non-null message from that check becomes a SYSVER error.
		/// Otherwise argument 1 is returned.
		/// </summary>
		public async Task<DataServiceResult<string>> ValidateAPICodeAsync(string apiKey, string apiCode)
		{
			UserApiKey = apiKey;

			var err = await CheckConnectionAsync(false);
			if (err != null)
				return new DataServiceResult<string>("CONNECT", err);

			var res = await Try("MOBILE.REGISTER.CLIENT", apiKey, apiCode);

			if (res.Type != "OK")
				return MakeResult<string>(res);

			string hostVersion = res.GetArg<string>(0);
			string id1 = res.GetArg<string>(1);

			var sysVersionResponse = SystemEnumConverter.ValidateSystemVersion(apiKey, hostVersion);

			if (sysVersionResponse != null)
				return new DataServiceResult<string>("SYSVER", sysVersionResponse);
			return new DataServiceResult<string>(id1);
		}

		/// <summary>
		/// An empty apiKey reuses the stored key. Any other value replaces it, which also decides
		/// the endpoint the connection check uses.
		/// </summary>
		public async Task<DataServiceResult<string>> GetHostVersionAsync(string apiKey)
		{
			if (apiKey == "")
				apiKey = UserApiKey;
			else
				UserApiKey = apiKey;

			var err = await CheckConnectionAsync(false);
			if (err != null)
				return new DataServiceResult<string>("CONNECT", err);

			var res = await Try("MOBILE.GET.SERVICE.VERSION", apiKey);
			if (res.ErrCode != null)
				return new DataServiceResult<string>(res.ErrCode, res.ErrMessage);
			return new DataServiceResult<string>(res.GetArg<string>(0));
		}

		public Task<DataServiceResult<HostInfo>> GetHostInfoAsync()
		{
			return Try<HostInfo>("MOBILE.GET.HOST.INFO");
		}

		public Task<DataServiceResult<bool>> IsAppPINSetForUserAsync(string userId)
		{
			return Try<bool>("MOBILE.IS.PIN.SET", userId);
		}

		public Task<DataServiceResult<bool>> SetAppPINAsync(string userId, string pin)
		{
			return Try<bool>("MOBILE.SET.PIN", userId, pin);
		}

		public Task<DataServiceResult<bool>> ValidateAppPINAsync(string userId, string pin)
		{
			return Try<bool>("MOBILE.VALIDATE.PIN", userId, pin);
		}

		public Task<DataServiceResult<AppointmentInfo[]>> GetAppointmentsAsync(IEnumerable<string> providers,
			IEnumerable<string> resources, DateTime startDate, DateTime endDate)
		{
			return Try<AppointmentInfo[]>("MOBILE.GET.APPOINTMENTS", providers.ToArray(), resources.ToArray(),
				startDate, endDate);
		}

		public Task<DataServiceResult<AppointmentDetail>> GetAppointmentDetailAsync(int appointmentId)
		{
			return Try<AppointmentDetail>("MOBILE.GET.APPOINTMENT.DETAIL", appointmentId);
		}

        public Task<DataServiceResult<PatientDetail>> GetPatientDetailAsync(string chartId)
        {
            return Try<PatientDetail>("MOBILE.GET.PATIENT.DETAIL", chartId);
        }

		public Task<DataServiceResult<ProviderInfo[]>> GetProvidersAsync()
		{
			return Try<ProviderInfo[]>("MOBILE.GET.PROVIDERS");
		}

		public Task<DataServiceResult<ResourceInfo[]>> GetResourcesAsync()
		{
			return Try<ResourceInfo[]>("MOBILE.GET.RESOURCES");
		}

		public Task<DataServiceResult<PatientDropDownLists>> GetPatientDropDownListsAsync()
		{
			return Try<PatientDropDownLists>("MOBILE.GET.PATIENT.DROPDOWNS");
		}

		public Task<DataServiceResult<AppointmentReason[]>> GetAppointmentReasonsAsync()
		{
			return Try<AppointmentReason[]>("MOBILE.GET.APPOINTMENT.REASONS");
		}

		public Task<DataServiceResult<PatientIntake>> GetPatientIntakeAsync(string chartID)
		{
			return Try<PatientIntake>("MOBILE.GET.PATIENT.INTAKE", chartID);
		}

		public Task<DataServiceResult<bool>> SavePatientIntakeAsync(PatientIntake patientIntake)
		{
			return Try<bool>("MOBILE.PUT.PATIENT.INTAKE", patientIntake);
		}

		public Task<DataServiceResult<string>> GetMedHistoryTemplateAsync()
		{
			return Try<string>("MOBILE.GET.MED.HISTORY.TEMPLATE");
		}

		public Task<DataServiceResult<string[]>> GetIntakeFormListAsync()
		{
			return Try<string[]>("MOBILE.GET.INTAKE.FORM.LIST");
		}

		public Task<DataServiceResult<FacilityInfo[]>> GetFacilitiesAsync()
		{			
			return Try<FacilityInfo[]>("MOBILE.GET.FACILITIES");
		}

		public Task<DataServiceResult<string[]>> GetSuperbillTemplatesAsync()
		{
			return Try<string[]>("MOBILE.GET.SUPERBILL.TEMPLATE.LIST");
		}

        /// <summary>
        /// Hosts whose ServiceVersion is 3.0.199 or later get the TEMPLATE2 message, which also
        /// sends reasonCode and may return one as argument 1. A null HostInfo or an older host gets
        /// only the name. Argument 0 is template XML, loaded with no XmlResolver so external
        /// references are not fetched, then deserialised into a SuperbillTemplate. The template is
        /// paired with the returned reason code, or with null when none is returned.
        /// </summary>
        public async Task<DataServiceResult<Tuple<SuperbillTemplate, string>>> GetSuperbillTemplateAsync(string name, string reasonCode)
		{
            FhMessage res;
            if (HostInfo != null && HostInfo.ServiceVersion >= new Version(3, 0, 199))        // GET.SUPERBILL.TEMPLATE2 includes reason code mapping logic
                res = await Try("MOBILE.GET.SUPERBILL.TEMPLATE2", name, reasonCode);
            else
                res = await Try("MOBILE.GET.SUPERBILL.TEMPLATE", name);
            
            if (res.ErrCode != null)
                return new DataServiceResult<Tuple<SuperbillTemplate, string>>(res.ErrCode, res.ErrMessage);
            
            string xml = res.GetArg<string>(0);
            reasonCode = res.ArgCount > 1 ? res.GetArg<string>(1) : null;
			var doc = new XmlDocument();
            doc.XmlResolver = null;
			doc.LoadXml(res.GetArg<string>(0));
			using (var reader = new XmlNodeReader(doc))
			{
                var serializer = new XmlSerializer(typeof(SuperbillTemplate));
                var resObj = serializer.Deserialize(reader);
                return new DataServiceResult<Tuple<SuperbillTemplate, string>>(new Tuple<SuperbillTemplate, string>((SuperbillTemplate)resObj, reasonCode));
			}
		}

		/// <summary>
		/// Serialises the template to XML text and sends it by name. Hosts at 3.0.199 or later also
		/// receive reasonCode and force. On success, reply arguments 0 and 1 are returned as a bool
		/// and string pair.
		/// </summary>
		public async Task<DataServiceResult<Tuple<bool, string>>> SaveSuperbillTemplateAsync(SuperbillTemplate template, string reasonCode, bool force)
		{
			var serializer = new XmlSerializer(template.GetType());
			var sb = new StringBuilder();
			using (var r = new StringWriter(sb))
			{
				serializer.Serialize(r, template);
			}
            FhMessage res;
            if (HostInfo != null && HostInfo.ServiceVersion >= new Version(3, 0, 199))            // PUT.SUPERBILL.TEMPLATE2 includes reason code mapping logic
                res = await Try("MOBILE.PUT.SUPERBILL.TEMPLATE2", template.Name, sb.ToString(), reasonCode, force);
            else
                res = await Try("MOBILE.PUT.SUPERBILL.TEMPLATE", template.Name, sb.ToString());

			if (res.ErrCode != null)
				return new DataServiceResult<Tuple<bool, string>>(res.ErrCode, res.ErrMessage);
			return new DataServiceResult<Tuple<bool, string>>(new Tuple<bool, string>(res.GetArg<bool>(0), res.GetArg<string>(1)));
		}

		public Task<DataServiceResult<bool>> DeleteSuperbillTemplateAsync(string name)
		{
			return Try<bool>("MOBILE.DELETE.SUPERBILL.TEMPLATE", name);
		}

		public Task<DataServiceResult<bool>> PostBillingAsync(BillingPost info)
		{
			return Try<bool>("MOBILE.PUT.BILLING", info);
		}

		public Task<DataServiceResult<string>> GetPatientIntakeFormAsync(string formName)
		{
			return Try<string>("MOBILE.GET.PATIENT.INTAKE.FORM", formName);
		}

		public Task<DataServiceResult<DiagnosisCode[]>> SearchDiagnosisCodeAsync(string codeOrDescription)
		{
			return Try<DiagnosisCode[]>("MOBILE.SEARCH.DIAGNOSIS.CODES", codeOrDescription);
		}

		public Task<DataServiceResult<ProcedureCode[]>> SearchProcedureCodeAsync(string codeOrDescription)
		{
			return Try<ProcedureCode[]>("MOBILE.SEARCH.PROCEDURE.CODES", codeOrDescription);
		}

		/// <summary>
		/// The reply is a flat list of alternating code and description arguments, paired into
		/// items. For example, the arguments [A, a, B, b] give two items: (A, a) and (B, b).
		/// </summary>
		public async Task<DataServiceResult<MultiItem[]>> SearchMultiItemAsync(string codeOrDescription)
		{
			var result = await Try("MOBILE.SEARCH.LINKED.PROCEDURE.CODES", codeOrDescription);

			if (result.ErrCode != null)
				return new DataServiceResult<MultiItem[]>(result.ErrCode, result.ErrMessage);

			var items = new MultiItem[result.ArgCount / 2];
			for (int i = 0; i < result.ArgCount; i += 2)
			{
				items[i / 2] = new MultiItem
				{
					Code = result.GetArg<string>(i, ""),
					Description = result.GetArg<string>(i + 1, "")
				};
			}
			return new DataServiceResult<MultiItem[]>(items);
		}

		/// <summary>
		/// Builds one superbill section from a linked procedure set. Argument 0 is the title; after
		/// it, each procedure argument is followed by its diagnosis array. Each procedure becomes a
		/// selected Procedure field. Each of its diagnoses is added after it only if no Diagnosis
		/// field has that code yet. Sequence follows insertion order: P1 with D1, then P2 with D1
		/// again, gives P1=1, D1=2, P2=3.
		/// </summary>
		public async Task<DataServiceResult<SuperbillSection>> GetMultiItemAsync(string code)
		{
			var result = await Try("MOBILE.GET.LINKED.PROCEDURE.DETAIL", code);

			if (result.ErrCode != null)
				return new DataServiceResult<SuperbillSection>(result.ErrCode, result.ErrMessage);

			string title = result.GetArg<string>(0, "");
			var fields = new List<SuperbillField>();

			for (int i = 1; i < result.ArgCount; i += 2)
			{
				var proc = result.GetArg<ProcedureCode>(i);
				var diags = result.GetArg<DiagnosisCode[]>(i + 1);
				var mods = new List<string>();
				foreach (var m in new string[] { proc.Modifier1, proc.Modifier2, proc.Modifier3, proc.Modifier4 })
				{
					// Null and empty modifier slots are skipped.
					if ((m ?? "") != "")
						mods.Add(m);
				}

				fields.Add(new SuperbillField
				{
					Code = proc.Code,
					DisplayText = proc.Description,
					FieldType = SuperbillFieldType.Procedure,
					Units = proc.Units,
					Modifiers = mods,
					Sequence = fields.Count + 1,
					IsSelected = true
				});

				for (int d = 0; d < diags.Length; d++)
				{
					// This check keeps a diagnosis shared by several procedures to a single field.
					if (fields.Where(p => p.Code == diags[d].Code && p.FieldType == SuperbillFieldType.Diagnosis).Select(p2 => p2.Code).ToList().Count == 0)
					{
						fields.Add(new SuperbillField
						{
							Code = diags[d].Code,
							DisplayText = diags[d].Description,
							FieldType = SuperbillFieldType.Diagnosis,
							Sequence = fields.Count + 1,
							IsSelected = true
						});
					}
				}
			}

			var section = new SuperbillSection
			{
				Title = title,
				Sequence = 1,
				Fields = fields
			};

			return new DataServiceResult<SuperbillSection>(section);
		}
		private async Task<DataServiceResult<T>> TryMakeResult<T>(T typ)
		{
			await Task.Delay(100);
			return new DataServiceResult<T>(typ);
		}

		public Task<DataServiceResult<PatientInfo>> CreatePatientAsync(PatientInfo patientInfo)
		{
			return Try<PatientInfo>("MOBILE.PUT.PATIENT", patientInfo);
		}

		public Task<DataServiceResult<PatientInfo[]>> SearchDuplicatePatientsAsync(PatientInfo patientInfo)
		{
			return Try<PatientInfo[]>("MOBILE.SEARCH.DUP.PATIENTS", patientInfo);
		}

		/// <summary>
		/// Argument 0 is the matched patients and argument 1 a bool; both are returned together in
		/// the tuple.
		/// </summary>
		public async Task<DataServiceResult<Tuple<PatientInfo[], bool>>> SearchPatientsAsync(string searchCriteria)
		{
			var result = await Try("MOBILE.SEARCH.PATIENTS", searchCriteria);

			if (result.ErrCode != null)
				return new DataServiceResult<Tuple<PatientInfo[], bool>>(result.ErrCode, result.ErrMessage);

			var patients = result.GetArg<PatientInfo[]>(0);
			var searchAllPatients = result.GetArg<bool>(1);
			return new DataServiceResult<Tuple<PatientInfo[], bool>>(Tuple.Create(patients, searchAllPatients));
		}

		/// <summary>
		/// Create and update send the same message, and only the Id tells them apart, so this
		/// wrapper requires 0.
		/// </summary>
		public Task<DataServiceResult<int>> CreateAppointmentAsync(AppointmentInfo appt, string note)
		{
			if (appt.Id != 0)
				throw new ArgumentException("CreateAppointmentAsync - Id must be 0");

			return Try<int>("MOBILE.PUT.APPOINTMENT", appt, note);
		}

		/// <summary>
		/// A non-zero Id makes the same message an update of that appointment.
		/// </summary>
		public Task<DataServiceResult<int>> UpdateAppointmentAsync(AppointmentInfo appt, string note)
		{
			if (appt.Id == 0)
				throw new ArgumentException("UpdateAppointmentAsync - Id must be specified");

			return Try<int>("MOBILE.PUT.APPOINTMENT", appt, note);
		}

		public Task<DataServiceResult<string>> DeleteAppointmentAsync(int appointmentId)
		{
			return Try<string>("MOBILE.DELETE.APPOINTMENT", appointmentId);
		}

		public Task<DataServiceResult<CaseInfo[]>> SearchCasesAsync(string chartId)
		{
			return Try<CaseInfo[]>("MOBILE.GET.CASES", chartId);
		}

		public Task<DataServiceResult<DiagnosisCode[]>> GetPatientDiagnosisCodesAsync(string id)
		{
			return Try<DiagnosisCode[]>("MOBILE.GET.PATIENT.DIAGNOSIS.CODES", id);
		}

		/// <summary>
		/// Reply argument 0 is read directly as an appointment and string pair.
		/// </summary>
		public Task<DataServiceResult<Tuple<AppointmentInfo, string>>> LockAppointmentAsync(string appointmentId)
		{
			return Try<Tuple<AppointmentInfo, string>>("MOBILE.LOCK.APPOINTMENT", appointmentId);
		}

		public Task<DataServiceResult<string>> UnlockAppointmentAsync(string appointmentId)
		{
			return Try<string>("MOBILE.UNLOCK.APPOINTMENT", appointmentId);
		}

		#endregion Public Methods

	}
}
