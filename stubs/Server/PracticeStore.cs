/*
 * STAND-IN: the practice server's data and its answer to each message type that
 * FhDataServiceProvider sends. Everything lives in memory as JSON, loaded from the seed file
 * (seed.json: practices with their users, providers, resources, facilities, patients and
 * appointments; code catalogs and linked procedure sets shared by all; PracticeDefaults holding the
 * reasons, superbill templates, intake lists and forms of each practice that lists none).
 * Replies are worked out from the store and the request, and what a request changes is kept.
 * Appointments are stored with their reason code, patient chart id and case number, and are sent
 * as AppointmentInfo with the reason's description, the patient and the case filled in.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using FhirHose;
using Newtonsoft.Json.Linq;

namespace Server
{
	class PracticeStore
	{
		/// <summary>
		/// A refusal sent back as an error reply; Args, when given, become ErrData and are
		/// formatted into the message.
		/// </summary>
		class Fault : Exception
		{
			public readonly string Code;
			public readonly object[] Args;
			public Fault(string code, string message, params object[] args) : base(message) { Code = code; Args = args; }
		}

		class ApptLock
		{
			public string SessionId, UserId;
			public DateTime Since;
		}

		const string REASON_TEMPLATE = "$%Bog$U$S#Templ$Ate";		// GET.SUPERBILL.TEMPLATE2: "the template linked to this reason"
		static readonly TimeSpan LockExpiry = TimeSpan.FromMinutes(15);
		static readonly HashSet<string> PreAuth = new HashSet<string> { "PING", "MOBILE.MSL.AUTH", "MOBILE.REGISTER.CLIENT", "MOBILE.GET.SERVICE.VERSION" };

		readonly object Sync = new object();
		readonly JObject Root;
		readonly JObject Urls;
		readonly Dictionary<string, ApptLock> Locks = new Dictionary<string, ApptLock>();
		readonly Dictionary<string, Func<MobileSession, FhMessage, object[]>> Handlers;

		public PracticeStore(string seedPath, JObject urls)
		{
			Urls = urls;
			Root = PracticeServer.ReadSeed(seedPath);
			foreach (JObject p in Root["Practices"])
			{
				// what a practice doesn't list itself it takes from PracticeDefaults
				foreach (var d in Obj(Root, "PracticeDefaults").Properties().Where(d => p[d.Name] == null))
					p[d.Name] = d.Value.DeepClone();
				foreach (JObject a in Arr(p, "Appointments"))
				{
					// seed appointments are given as a day offset from today, a time and a length
					var start = DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Unspecified).AddDays((int)a["Day"]) + TimeSpan.Parse((string)a["Time"], CultureInfo.InvariantCulture);
					a["StartDateTime"] = start;
					a["EndDateTime"] = start.AddMinutes((int)a["Minutes"]);
					a.Remove("Day"); a.Remove("Time"); a.Remove("Minutes");
				}
			}

			Handlers = new Dictionary<string, Func<MobileSession, FhMessage, object[]>>
			{
				["PING"] = (s, r) => A((int?)Root["PingSeconds"] ?? 30),
				["MOBILE.MSL.AUTH"] = Auth,
				["MOBILE.REGISTER.CLIENT"] = RegisterClient,
				["MOBILE.GET.SERVICE.VERSION"] = (s, r) => A((string)PracticeByKey(r.GetArg<string>(0))["HostVersion"]),
				["MOBILE.GET.HOST.INFO"] = (s, r) => A(s.Practice["HostInfo"]),
				["MOBILE.IS.PIN.SET"] = (s, r) => A((bool?)UserById(s.Practice, r.GetArg<string>(0))["AppPinSet"] ?? false),
				["MOBILE.SET.PIN"] = SetPin,
				["MOBILE.VALIDATE.PIN"] = (s, r) => A((string)UserById(s.Practice, r.GetArg<string>(0))["Pin"] == r.GetArg<string>(1)),
				["MOBILE.GET.APPOINTMENTS"] = GetAppointments,
				["MOBILE.GET.APPOINTMENT.DETAIL"] = GetAppointmentDetail,
				["MOBILE.GET.PATIENT.DETAIL"] = (s, r) => A(PatientDetail(s.Practice, PatientByChart(s.Practice, r.GetArg<string>(0)))),
				["MOBILE.GET.PROVIDERS"] = (s, r) => A(Arr(s.Practice, "Providers")),
				["MOBILE.GET.RESOURCES"] = (s, r) => A(Arr(s.Practice, "Resources")),
				["MOBILE.GET.PATIENT.DROPDOWNS"] = (s, r) => A(s.Practice["DropDowns"]),
				["MOBILE.GET.APPOINTMENT.REASONS"] = (s, r) => A(Arr(s.Practice, "Reasons")),
				["MOBILE.GET.PATIENT.INTAKE"] = GetPatientIntake,
				["MOBILE.PUT.PATIENT.INTAKE"] = PutPatientIntake,
				["MOBILE.GET.MED.HISTORY.TEMPLATE"] = (s, r) => A((string)s.Practice["MedHistoryTemplate"]),
				["MOBILE.GET.INTAKE.FORM.LIST"] = (s, r) => A((object)Obj(s.Practice, "IntakeForms").Properties().Select(p => p.Name).ToArray()),
				["MOBILE.GET.PATIENT.INTAKE.FORM"] = GetIntakeForm,
				["MOBILE.GET.FACILITIES"] = (s, r) => A(Arr(s.Practice, "Facilities")),
				["MOBILE.GET.SUPERBILL.TEMPLATE.LIST"] = (s, r) => A((object)Obj(s.Practice, "Templates").Properties().Select(p => p.Name).ToArray()),
				["MOBILE.GET.SUPERBILL.TEMPLATE"] = (s, r) => A(Template(s.Practice, r.GetArg<string>(0))),
				["MOBILE.GET.SUPERBILL.TEMPLATE2"] = GetTemplate2,
				["MOBILE.PUT.SUPERBILL.TEMPLATE"] = (s, r) => PutTemplate(s.Practice, r.GetArg<string>(0), r.GetArg<string>(1), "", true, false),
				["MOBILE.PUT.SUPERBILL.TEMPLATE2"] = (s, r) => PutTemplate(s.Practice, r.GetArg<string>(0), r.GetArg<string>(1), r.GetArg<string>(2, ""), r.GetArg<bool>(3), true),
				["MOBILE.DELETE.SUPERBILL.TEMPLATE"] = DeleteTemplate,
				["MOBILE.PUT.BILLING"] = PutBilling,
				["MOBILE.SEARCH.DIAGNOSIS.CODES"] = (s, r) => A(SearchCatalog("DiagnosisCodes", r.GetArg<string>(0, ""))),
				["MOBILE.SEARCH.PROCEDURE.CODES"] = (s, r) => A(SearchCatalog("ProcedureCodes", r.GetArg<string>(0, ""))),
				["MOBILE.SEARCH.LINKED.PROCEDURE.CODES"] = SearchLinked,
				["MOBILE.GET.LINKED.PROCEDURE.DETAIL"] = GetLinkedDetail,
				["MOBILE.PUT.PATIENT"] = PutPatient,
				["MOBILE.SEARCH.DUP.PATIENTS"] = SearchDuplicates,
				["MOBILE.SEARCH.PATIENTS"] = SearchPatients,
				["MOBILE.PUT.APPOINTMENT"] = PutAppointment,
				["MOBILE.DELETE.APPOINTMENT"] = DeleteAppointment,
				["MOBILE.GET.CASES"] = (s, r) => A(new JArray(Arr(PatientByChart(s.Practice, r.GetArg<string>(0)), "Cases").Select(CaseInfo))),
				["MOBILE.GET.PATIENT.DIAGNOSIS.CODES"] = GetPatientDiagnoses,
				["MOBILE.LOCK.APPOINTMENT"] = LockAppointment,
				["MOBILE.UNLOCK.APPOINTMENT"] = UnlockAppointment,
			};
		}

		#region Dispatch

		public FhMessage Handle(MobileSession s, FhMessage req)
		{
			try
			{
				if (!Handlers.TryGetValue(req.Type ?? "", out var handler))
					throw new Fault("UNKNOWN", "Unknown message type " + req.Type);
				lock (Sync)
				{
					if (!PreAuth.Contains(req.Type) && s.User == null)
						throw new Fault("NOTAUTH", "Not logged in");
					var res = FhMessage.MakeReply(req.Id);
					foreach (var a in handler(s, req))
						res.PushArg(a);
					return res;
				}
			}
			catch (Fault f)
			{
				return FhMessage.MakeError(req.Id, "S", f.Code, f.Message, f.Args);
			}
			catch (Exception ex)
			{
				return FhMessage.MakeError(req.Id, "S", ex.GetType().Name, ex.Message);
			}
		}

		public JObject Snapshot(string apiKey)
		{
			lock (Sync)
				return (JObject)Practices().FirstOrDefault(p => (string)p["ApiKey"] == apiKey)?.DeepClone();
		}

		public void DropLocks(MobileSession s)
		{
			lock (Sync)
				foreach (var key in Locks.Where(l => l.Value.SessionId == s.SessionId).Select(l => l.Key).ToList())
					Locks.Remove(key);
		}

		static object[] A(params object[] args) { return args; }

		#endregion

		#region Session, users, PINs

		object[] Auth(MobileSession s, FhMessage r)
		{
			var p = PracticeByKey(r.GetArg<string>(0));
			string home = (string)p["Home"] ?? "cloud";
			if (home != s.Endpoint)
				throw new Fault("WRONGONE", "The practice is served at {0}", (string)Urls[home]);

			var user = Arr(p, "Users").Cast<JObject>().FirstOrDefault(u => string.Equals((string)u["UserId"], r.GetArg<string>(1), StringComparison.OrdinalIgnoreCase));
			if (user == null || (string)user["Password"] != r.GetArg<string>(2))
				throw new Fault("BADLOGIN", "Invalid user name or password");
			if ((bool?)user["Disabled"] == true)
				throw new Fault("DISABLED", "This user account is disabled.  Please see your administrator.");

			s.Practice = p;
			s.User = user;
			s.Device = r.GetArg<JObject>(3);
			if (s.Device != null)
				Obj(p, "Devices")[(string)s.Device["DeviceId"] ?? ""] = s.Device;
			if (r.GetArg<bool>(4))
				Arr(p, "LoginEvents").Add(new JObject { ["UserId"] = user["UserId"], ["Time"] = DateTime.Now, ["DeviceId"] = s.Device?["DeviceId"] });
			return A((string)user["PreferredName"], p["HostInfo"]);
		}

		object[] RegisterClient(MobileSession s, FhMessage r)
		{
			var p = Practices().FirstOrDefault(x => (string)x["ApiKey"] == r.GetArg<string>(0) && (string)x["RegistrationCode"] == r.GetArg<string>(1));
			if (p == null)
				throw new Fault("BADCODE", "Invalid API key or registration code");
			return A((string)p["HostVersion"], (string)p["Name"]);
		}

		object[] SetPin(MobileSession s, FhMessage r)
		{
			var user = UserById(s.Practice, r.GetArg<string>(0));
			if (user != s.User)
				throw new Fault("NOTALLOWED", "A PIN can only be set for the user logged in");
			string pin = r.GetArg<string>(1) ?? "";
			if (!Regex.IsMatch(pin, "^[0-9]{4}$"))
				return A(false);
			user["Pin"] = pin;
			return A(true);
		}

		#endregion

		#region Appointments

		object[] GetAppointments(MobileSession s, FhMessage r)
		{
			var providers = r.GetArg<string[]>(0) ?? new string[0];
			var resources = r.GetArg<string[]>(1) ?? new string[0];
			DateTime start = r.GetArg<DateTime>(2), end = r.GetArg<DateTime>(3);
			var list = Arr(s.Practice, "Appointments").Cast<JObject>()
				.Where(a => providers.Contains((string)a["ProviderCode"]) || resources.Contains((string)a["ResourceId"]))
				.Where(a => Date(a["StartDateTime"]) >= start && Date(a["StartDateTime"]) <= end)
				.OrderBy(a => Date(a["StartDateTime"]))
				.Select(a => ApptInfo(s.Practice, a));
			return A(new JArray(list));
		}

		object[] GetAppointmentDetail(MobileSession s, FhMessage r)
		{
			// id 0 is no appointment (a patient picked without one): its detail is empty
			if (r.GetArg<int>(0) == 0)
				return A(new JObject { ["ApptNote"] = "" });
			var a = ApptById(s.Practice, r.GetArg<int>(0));
			var pat = PatientOrNull(s.Practice, (string)a["ChartId"]);
			return A(new JObject
			{
				["ApptNote"] = (string)a["Note"] ?? "",
				["AppointmentInfo"] = ApptInfo(s.Practice, a),
				["PatientDetail"] = pat == null ? null : PatientDetail(s.Practice, pat)
			});
		}

		/// <summary>
		/// Id 0 adds the appointment; any other Id updates it, unless it repeats or another session
		/// holds its lock. This session's lock is released after the update.
		/// </summary>
		object[] PutAppointment(MobileSession s, FhMessage r)
		{
			var p = s.Practice;
			var info = r.GetArg<JObject>(0);
			string note = r.GetArg<string>(1, "");
			int id = (int)info["Id"];
			JObject a;
			if (id == 0)
			{
				a = new JObject { ["Id"] = Arr(p, "Appointments").Select(x => (int)x["Id"]).DefaultIfEmpty(0).Max() + 1 };
				string chart = (string)Value(info["Patient"])?["ChartId"];
				if (string.IsNullOrEmpty(chart))
					throw new Fault("BADAPPT", "The appointment has no patient");
				a["ChartId"] = PatientByChart(p, chart)["Info"]["ChartId"];
				a["ChargesSent"] = false;
				a["IntakeDone"] = false;
				a["IsRepeating"] = false;
			}
			else
			{
				a = ApptById(p, id);
				CheckChangeable(s, a);
			}

			string provider = (string)info["ProviderCode"] ?? "", resource = (string)info["ResourceId"] ?? "", reason = (string)info["Reason"] ?? "";
			if (provider == "" && resource == "")
				throw new Fault("BADAPPT", "The appointment needs a provider or a resource");
			if (provider != "" && !Arr(p, "Providers").Any(x => (string)x["UserId"] == provider))
				throw new Fault("BADAPPT", "Unknown provider " + provider);
			if (resource != "" && !Arr(p, "Resources").Any(x => (string)x["Id"] == resource))
				throw new Fault("BADAPPT", "Unknown resource " + resource);
			if (reason != "" && !Arr(p, "Reasons").Any(x => (string)x["Code"] == reason))
				throw new Fault("BADAPPT", "Unknown reason " + reason);
			DateTime start = Date(info["StartDateTime"]), end = Date(info["EndDateTime"]);
			if (end <= start)
				throw new Fault("BADAPPT", "The appointment must end after it starts");
			int? caseNo = (int?)Value(info["SelectedCase"])?["CaseNumber"];
			if (caseNo >= 0 && !Arr(PatientByChart(p, (string)a["ChartId"]), "Cases").Any(c => (int)c["CaseNumber"] == caseNo))
				throw new Fault("BADAPPT", "Case " + caseNo + " does not belong to the patient");

			a["StartDateTime"] = start;
			a["EndDateTime"] = end;
			a["ProviderCode"] = provider;
			a["ResourceId"] = resource;
			a["Reason"] = reason;
			a["CaseNumber"] = caseNo >= 0 ? caseNo : null;
			foreach (var f in new[] { "AppointmentStatus", "EligibilityStatus", "AppointmentColor", "AppointmentTextColor", "AppointmentDescription", "AppointmentPhone", "CopayAmount" })
				a[f] = info[f]?.DeepClone();
			a["Note"] = note;
			if (id == 0)
				Arr(p, "Appointments").Add(a);
			else
				Locks.Remove(LockKey(p, id));
			return A((int)a["Id"]);
		}

		object[] DeleteAppointment(MobileSession s, FhMessage r)
		{
			int id = r.GetArg<int>(0);
			var a = ApptById(s.Practice, id);
			CheckChangeable(s, a);
			a.Remove();
			Locks.Remove(LockKey(s.Practice, id));
			return A(id.ToString());
		}

		object[] LockAppointment(MobileSession s, FhMessage r)
		{
			var a = ApptById(s.Practice, ParseId(r.GetArg<string>(0)));
			CheckChangeable(s, a);
			var l = new ApptLock { SessionId = s.SessionId, UserId = (string)s.User["UserId"], Since = DateTime.Now };
			Locks[LockKey(s.Practice, (int)a["Id"])] = l;
			return A(Tuple.Create(ApptInfo(s.Practice, a), l.UserId + "@" + l.Since.ToString("s")));
		}

		object[] UnlockAppointment(MobileSession s, FhMessage r)
		{
			string key = LockKey(s.Practice, ParseId(r.GetArg<string>(0)));
			if (Locks.TryGetValue(key, out var l) && l.SessionId == s.SessionId)
				Locks.Remove(key);
			return A("OK");
		}

		/// <summary>
		/// Repeating appointments can't be changed from mobile, nor one that another session has
		/// locked within the lock's lifetime.
		/// </summary>
		void CheckChangeable(MobileSession s, JObject a)
		{
			if ((bool?)a["IsRepeating"] == true)
				throw new Fault("REPEATING", "Repeat Appointments cannot be changed from mobile.");
			if (Locks.TryGetValue(LockKey(s.Practice, (int)a["Id"]), out var l) && l.SessionId != s.SessionId && DateTime.Now - l.Since < LockExpiry)
				throw new Fault("LOCKED", "The appointment is locked by " + l.UserId);
		}

		static string LockKey(JObject p, int id) { return (string)p["ApiKey"] + "/" + id; }

		static int ParseId(string id)
		{
			if (!int.TryParse(id, out int n))
				throw new Fault("NOTFOUND", "Appointment " + id + " was not found");
			return n;
		}

		JObject ApptById(JObject p, int id)
		{
			var a = Arr(p, "Appointments").Cast<JObject>().FirstOrDefault(x => (int)x["Id"] == id);
			if (a == null)
				throw new Fault("NOTFOUND", "Appointment " + id + " was not found");
			return a;
		}

		/// <summary>
		/// The stored appointment as the client sees it. Colours not set on the appointment are
		/// its reason's.
		/// </summary>
		JObject ApptInfo(JObject p, JObject a)
		{
			var reason = Arr(p, "Reasons").FirstOrDefault(x => (string)x["Code"] == (string)a["Reason"]);
			var pat = PatientOrNull(p, (string)a["ChartId"]);
			var caseNo = (int?)a["CaseNumber"];
			var caseObj = caseNo == null || pat == null ? null : Arr(pat, "Cases").FirstOrDefault(c => (int)c["CaseNumber"] == caseNo);
			return new JObject
			{
				["Id"] = a["Id"],
				["StartDateTime"] = a["StartDateTime"],
				["EndDateTime"] = a["EndDateTime"],
				["Reason"] = (string)reason?["Description"] ?? "",
				["Patient"] = pat == null ? null : PatientInfo(pat),
				["AppointmentColor"] = Value(a["AppointmentColor"]) ?? reason?["AppointmentColor"],
				["AppointmentTextColor"] = Value(a["AppointmentTextColor"]) ?? reason?["AppointmentTextColor"],
				["AppointmentDescription"] = a["AppointmentDescription"],
				["AppointmentPhone"] = a["AppointmentPhone"],
				["ProviderCode"] = (string)a["ProviderCode"] ?? "",
				["AppointmentStatus"] = a["AppointmentStatus"],
				["EligibilityStatus"] = Value(a["EligibilityStatus"]) ?? "None",
				["ChargesSent"] = (bool?)a["ChargesSent"] ?? false,
				["IntakeDone"] = (bool?)a["IntakeDone"] ?? false,
				["ResourceId"] = (string)a["ResourceId"] ?? "",
				["IsRepeating"] = (bool?)a["IsRepeating"] ?? false,
				["CopayAmount"] = a["CopayAmount"],
				["SelectedCase"] = caseObj == null ? null : CaseInfo(caseObj)
			};
		}

		#endregion

		#region Patients

		JObject PatientByChart(JObject p, string chartId)
		{
			var pat = PatientOrNull(p, chartId);
			if (pat == null)
				throw new Fault("NOTFOUND", "Patient " + chartId + " was not found");
			return pat;
		}

		static JObject PatientOrNull(JObject p, string chartOrId)
		{
			if (string.IsNullOrEmpty(chartOrId))
				return null;
			var pats = Arr(p, "Patients").Cast<JObject>();
			return pats.FirstOrDefault(x => string.Equals((string)x["Info"]["ChartId"], chartOrId, StringComparison.OrdinalIgnoreCase))
				?? pats.FirstOrDefault(x => (string)x["Info"]["Id"] == chartOrId);
		}

		static JObject PatientInfo(JObject pat)
		{
			return (JObject)pat["Info"].DeepClone();
		}

		JObject PatientDetail(JObject p, JObject pat)
		{
			var billing = (JObject)(pat["Billing"]?.DeepClone() ?? new JObject());
			var rows = Arr(billing, "AccountBalanceDetails");
			billing["AccountBalance"] = rows.Sum(x => (decimal?)x["Amount"] ?? 0m);
			billing["CopayAmount"] = (decimal?)billing["CopayAmount"] ?? 0m;
			var defCase = Arr(pat, "Cases").FirstOrDefault(c => (int)c["CaseNumber"] == ((int?)pat["DefaultCase"] ?? -1));
			billing["DefaultCase"] = defCase == null ? null : CaseInfo(defCase);
			return new JObject { ["Patient"] = PatientInfo(pat), ["PatientBilling"] = billing };
		}

		static JObject CaseInfo(JToken c)
		{
			var ci = (JObject)c.DeepClone();
			ci.Remove("Diagnoses");
			return ci;
		}

		object[] PutPatient(MobileSession s, FhMessage r)
		{
			var pat = NewPatient(s.Practice, r.GetArg<JObject>(0));
			return A(PatientInfo(pat));
		}

		/// <summary>
		/// Checks a new patient's names, birth date and gender, gives it the next id and a chart id
		/// by the practice's rule (Name: 3 letters of the last name, 2 of the first and a number;
		/// Number: the next number), and stores it.
		/// </summary>
		JObject NewPatient(JObject p, JObject given)
		{
			var info = new JObject();
			foreach (var f in new[] { "FirstName", "MiddleName", "LastName", "DOB", "Gender", "HomePhone", "MobilePhone", "PrimaryPhone", "SocialSecurity", "PrimaryAddress" })
				info[f] = given[f]?.DeepClone();
			string first = ((string)info["FirstName"] ?? "").Trim(), last = ((string)info["LastName"] ?? "").Trim();
			string gender = ((string)info["Gender"] ?? "").Trim();
			if (first == "" || last == "")
				throw new Fault("BADPATIENT", "First and last name are required");
			var dob = Date(info["DOB"]);
			if (dob < new DateTime(1890, 1, 1) || dob > DateTime.Today)
				throw new Fault("BADPATIENT", "The date of birth must be between 01/01/1890 and today");
			if (gender != "Male" && gender != "Female")
				throw new Fault("BADPATIENT", "Gender must be Male or Female");
			info["FirstName"] = first;
			info["LastName"] = last;
			info["Gender"] = gender;
			info["DOB"] = dob;

			var pats = Arr(p, "Patients");
			var infos = pats.Select(x => x["Info"]).ToList();
			info["Id"] = (infos.Select(x => int.TryParse((string)x["Id"], out int n) ? n : 0).DefaultIfEmpty(0).Max() + 1).ToString();
			if ((string)p["ChartIds"] == "Number")
				info["ChartId"] = (infos.Select(x => int.TryParse((string)x["ChartId"], out int n) ? n : 0).DefaultIfEmpty(0).Max() + 1).ToString();
			else
			{
				string stem = (Letters(last) + "XXX").Substring(0, 3) + (Letters(first) + "XX").Substring(0, 2);
				int seq = 0;
				while (infos.Any(x => (string)x["ChartId"] == stem + seq.ToString("000")))
					seq++;
				info["ChartId"] = stem + seq.ToString("000");
			}
			var pat = new JObject { ["Info"] = info, ["Billing"] = new JObject { ["CopayAmount"] = 0m }, ["DefaultCase"] = null, ["Cases"] = new JArray(), ["Diagnoses"] = new JArray() };
			pats.Add(pat);
			return pat;
		}

		static string Letters(string s) { return new string(s.Where(char.IsLetter).ToArray()).ToUpperInvariant(); }

		object[] SearchDuplicates(MobileSession s, FhMessage r)
		{
			var given = r.GetArg<JObject>(0);
			string gender = ((string)given["Gender"] ?? "").Trim();
			var dob = Date(given["DOB"]).Date;
			var list = Arr(s.Practice, "Patients").Cast<JObject>().Where(x =>
				Same(x["Info"]["FirstName"], given["FirstName"]) && Same(x["Info"]["LastName"], given["LastName"])
				&& Date(x["Info"]["DOB"]).Date == dob && string.Equals(((string)x["Info"]["Gender"] ?? "").Trim(), gender, StringComparison.OrdinalIgnoreCase));
			return A(new JArray(list.Select(PatientInfo)));
		}

		static bool Same(JToken a, JToken b)
		{
			return string.Equals(((string)a ?? "").Trim(), ((string)b ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// "Last, First" matches name beginnings; otherwise each word must begin the first or last
		/// name, or be the chart id, a birth date (MM/dd/yyyy or MMddyyyy) or part of a phone number.
		/// The first SearchLimit matches are sent, with true when there were more.
		/// </summary>
		object[] SearchPatients(MobileSession s, FhMessage r)
		{
			string text = (r.GetArg<string>(0) ?? "").Trim();
			int limit = (int?)Root["SearchLimit"] ?? 50;
			Func<JObject, bool> match;
			if (text.Contains(","))
			{
				var parts = text.Split(',');
				string last = parts[0].Trim(), first = parts[1].Trim();
				match = i => Starts(i["LastName"], last) && Starts(i["FirstName"], first);
			}
			else
			{
				var words = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				match = i => words.All(w => Starts(i["LastName"], w) || Starts(i["FirstName"], w)
					|| string.Equals((string)i["ChartId"], w, StringComparison.OrdinalIgnoreCase)
					|| (DateTime.TryParseExact(w, new[] { "MM/dd/yyyy", "M/d/yyyy", "MMddyyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) && Date(i["DOB"]).Date == d)
					|| (Digits(w).Length >= 4 && new[] { "HomePhone", "MobilePhone", "PrimaryPhone" }.Any(f => Digits((string)i[f]).Contains(Digits(w)))));
			}
			var found = Arr(s.Practice, "Patients").Cast<JObject>().Where(x => match((JObject)x["Info"]))
				.OrderBy(x => (string)x["Info"]["LastName"]).ThenBy(x => (string)x["Info"]["FirstName"]).ToList();
			return A(new JArray(found.Take(limit).Select(PatientInfo)), found.Count > limit);
		}

		static bool Starts(JToken t, string prefix)
		{
			return ((string)t ?? "").StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
		}

		static string Digits(string s) { return new string((s ?? "").Where(char.IsDigit).ToArray()); }

		/// <summary>
		/// A practice whose host keeps diagnoses on cases (Medisoft) is asked by case number; any
		/// other by patient id or chart id.
		/// </summary>
		object[] GetPatientDiagnoses(MobileSession s, FhMessage r)
		{
			string id = r.GetArg<string>(0);
			JToken codes = null;
			if ((string)s.Practice["HostInfo"]["CoreApplication"] == "Medisoft" && int.TryParse(id, out int caseNo))
				codes = Arr(s.Practice, "Patients").SelectMany(x => Arr((JObject)x, "Cases")).FirstOrDefault(c => (int)c["CaseNumber"] == caseNo)?["Diagnoses"];
			if (codes == null)
				codes = PatientByChart(s.Practice, id)["Diagnoses"];
			var catalog = Arr(Root, "DiagnosisCodes");
			return A(new JArray((codes ?? new JArray()).Select(c => catalog.FirstOrDefault(d => (string)d["Code"] == (string)c)).Where(d => d != null)));
		}

		#endregion

		#region Intake

		/// <summary>
		/// The last intake stored for the chart, else one filled in from the patient's record.
		/// </summary>
		object[] GetPatientIntake(MobileSession s, FhMessage r)
		{
			string chart = r.GetArg<string>(0);
			var pat = PatientByChart(s.Practice, chart);
			var stored = Obj(s.Practice, "Intakes")[(string)pat["Info"]["ChartId"]];
			if (stored != null)
				return A(stored);
			var i = pat["Info"];
			var addr = Value(i["PrimaryAddress"]) ?? new JObject();
			return A(new JObject
			{
				["FirstName"] = i["FirstName"], ["MiddleName"] = i["MiddleName"], ["LastName"] = i["LastName"],
				["Street1"] = addr["Address1"], ["Street2"] = addr["Address2"], ["City"] = addr["City"], ["State"] = addr["State"], ["ZipCode"] = addr["Zip"],
				["HomePhone"] = i["HomePhone"], ["CellPhone"] = i["MobilePhone"],
				["DateOfBirth"] = Date(i["DOB"]).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture),
				["SocialSecurityNumber"] = i["SocialSecurity"],
				["Gender"] = i["Gender"]
			});
		}

		/// <summary>
		/// Checks the names, birth date and phone, then stores the intake under the chart of the
		/// patient with that name and birth date, and among several the one with that street or home
		/// phone (a new patient when there is none), brings the
		/// patient's demographics up to date and marks the intake done on the patient's appointment
		/// today.
		/// </summary>
		object[] PutPatientIntake(MobileSession s, FhMessage r)
		{
			var p = s.Practice;
			var intake = r.GetArg<JObject>(0);
			string first = ((string)intake["FirstName"] ?? "").Trim(), last = ((string)intake["LastName"] ?? "").Trim();
			if (first == "" || last == "")
				throw new Fault("BADINTAKE", "First and last name are required");
			if (!DateTime.TryParseExact(((string)intake["DateOfBirth"] ?? "").Trim(), new[] { "MM/dd/yyyy", "M/d/yyyy", "MMddyyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dob))
				throw new Fault("BADINTAKE", "The date of birth is not valid (MM/dd/yyyy)");
			if (new[] { "HomePhone", "CellPhone", "WorkPhone" }.All(f => Digits((string)intake[f]) == ""))
				throw new Fault("BADINTAKE", "At least one phone number is required");

			// of patients sharing the name and birth date, the one the intake was filled from (its street or home phone)
			var pat = Arr(p, "Patients").Cast<JObject>().Where(x => Same(x["Info"]["FirstName"], first) && Same(x["Info"]["LastName"], last) && Date(x["Info"]["DOB"]).Date == dob)
				.OrderByDescending(x => Same(Value(x["Info"]["PrimaryAddress"])?["Address1"], intake["Street1"]) || Same(x["Info"]["HomePhone"], intake["HomePhone"])).FirstOrDefault();
			var addr = new JObject { ["Address1"] = intake["Street1"], ["Address2"] = intake["Street2"], ["City"] = intake["City"], ["State"] = intake["State"], ["Zip"] = intake["ZipCode"] };
			var given = new JObject
			{
				["FirstName"] = first, ["MiddleName"] = intake["MiddleName"], ["LastName"] = last, ["DOB"] = dob,
				["Gender"] = (string)intake["Gender"] ?? (string)pat?["Info"]["Gender"], ["HomePhone"] = intake["HomePhone"], ["MobilePhone"] = intake["CellPhone"],
				["PrimaryPhone"] = Digits((string)intake["CellPhone"]) != "" ? intake["CellPhone"] : intake["HomePhone"],
				["SocialSecurity"] = intake["SocialSecurityNumber"], ["PrimaryAddress"] = addr
			};
			if (pat == null)
				pat = NewPatient(p, given);
			else
				foreach (var f in given.Properties().Where(f => f.Value.Type != JTokenType.Null))
					pat["Info"][f.Name] = f.Value;
			string chart = (string)pat["Info"]["ChartId"];
			intake["Saved"] = DateTime.Now;
			Obj(p, "Intakes")[chart] = intake;
			var appt = Arr(p, "Appointments").FirstOrDefault(a => (string)a["ChartId"] == chart && Date(a["StartDateTime"]).Date == DateTime.Today);
			if (appt != null)
				appt["IntakeDone"] = true;
			return A(true);
		}

		object[] GetIntakeForm(MobileSession s, FhMessage r)
		{
			string name = r.GetArg<string>(0);
			var html = Obj(s.Practice, "IntakeForms")[name ?? ""];
			if (html == null)
				throw new Fault("NOTFOUND", "Intake form '" + name + "' was not found");
			return A((string)html);
		}

		#endregion

		#region Superbill templates

		string Template(JObject p, string name)
		{
			var xml = Obj(p, "Templates")[name ?? ""];
			if (xml == null)
				throw new Fault("FileNotFoundException", "Superbill template '" + name + "' was not found");
			return (string)xml;
		}

		string LinkedReason(JObject p, string name)
		{
			return Obj(p, "TemplateReasons").Properties().FirstOrDefault(x => (string)x.Value == name)?.Name;
		}

		object[] GetTemplate2(MobileSession s, FhMessage r)
		{
			string name = r.GetArg<string>(0), reason = r.GetArg<string>(1, "");
			if (name == REASON_TEMPLATE)
			{
				name = (string)Obj(s.Practice, "TemplateReasons")[reason];
				if (name == null)
					throw new Fault("FileNotFoundException", "No superbill template is linked to reason '" + reason + "'");
			}
			return A(Template(s.Practice, name), LinkedReason(s.Practice, name));
		}

		/// <summary>
		/// Checks the name's characters and that the XML is a template of that name. With a reason:
		/// one linked to another template is only moved when forced ([false, other] otherwise), and
		/// Default takes none. The template then holds only the given reason link (none for "").
		/// </summary>
		object[] PutTemplate(JObject p, string name, string xml, string reason, bool force, bool withReasons)
		{
			if (string.IsNullOrEmpty(name) || !Regex.IsMatch(name, @"^[A-Za-z0-9 ,.'()\-_]+$"))
				throw new Fault("BADNAME", "The template name may only hold letters, digits, spaces and , . ' ( ) - _");
			XElement root;
			try { root = XDocument.Parse(xml ?? "").Root; }
			catch (Exception ex) { throw new Fault("BADXML", "The template is not valid XML: " + ex.Message); }
			if (root.Name.LocalName != "SuperbillTemplate" || (string)root.Elements().FirstOrDefault(e => e.Name.LocalName == "Name") != name)
				throw new Fault("BADXML", "The XML is not the superbill template '" + name + "'");

			var links = Obj(p, "TemplateReasons");
			if (withReasons)
			{
				reason = reason ?? "";
				if (reason != "")
				{
					if (name == "Default")
						throw new Fault("BADREASON", "The Default template can not be associated with a Reason.");
					if (!Arr(p, "Reasons").Any(x => (string)x["Code"] == reason))
						throw new Fault("BADREASON", "Unknown reason " + reason);
					string other = (string)links[reason];
					if (other != null && other != name && !force)
						return A(false, other);
				}
				foreach (var l in links.Properties().Where(x => (string)x.Value == name).ToList())
					l.Remove();
				if (reason != "")
					links[reason] = name;
			}
			Obj(p, "Templates")[name] = xml;
			return A(true, "");
		}

		object[] DeleteTemplate(MobileSession s, FhMessage r)
		{
			string name = r.GetArg<string>(0);
			if (name == "Default")
				throw new Fault("BADNAME", "The Default template can not be deleted.");
			Template(s.Practice, name);
			Obj(s.Practice, "Templates").Remove(name);
			foreach (var l in Obj(s.Practice, "TemplateReasons").Properties().Where(x => (string)x.Value == name).ToList())
				l.Remove();
			return A(true);
		}

		#endregion

		#region Codes and charges

		/// <summary>
		/// Codes beginning with the text or descriptions holding it, case ignored, at most
		/// SearchLimit of them.
		/// </summary>
		JArray SearchCatalog(string catalog, string text)
		{
			text = text.Trim();
			return new JArray(Arr(Root, catalog).Where(c => Starts(c["Code"], text)
				|| ((string)c["Description"] ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).Take((int?)Root["SearchLimit"] ?? 50));
		}

		object[] SearchLinked(MobileSession s, FhMessage r)
		{
			string text = r.GetArg<string>(0, "").Trim();
			var found = Arr(Root, "LinkedProcedures").Where(c => Starts(c["Code"], text)
				|| ((string)c["Description"] ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
			return found.SelectMany(c => new object[] { (string)c["Code"], (string)c["Description"] }).ToArray();
		}

		/// <summary>
		/// The set's title, then each procedure followed by its diagnoses.
		/// </summary>
		object[] GetLinkedDetail(MobileSession s, FhMessage r)
		{
			string code = r.GetArg<string>(0);
			var set = Arr(Root, "LinkedProcedures").FirstOrDefault(c => (string)c["Code"] == code);
			if (set == null)
				throw new Fault("NOTFOUND", "Linked procedure set '" + code + "' was not found");
			var args = new List<object> { (string)set["Description"] };
			foreach (var item in Arr((JObject)set, "Items"))
			{
				args.Add(CatalogEntry("ProcedureCodes", (string)item["Procedure"]));
				args.Add(new JArray(item["Diagnoses"].Select(d => CatalogEntry("DiagnosisCodes", (string)d))));
			}
			return args.ToArray();
		}

		JToken CatalogEntry(string catalog, string code)
		{
			var c = Arr(Root, catalog).FirstOrDefault(x => string.Equals((string)x["Code"], code, StringComparison.OrdinalIgnoreCase));
			if (c == null)
				throw new Fault("BADCODE", "Unknown code " + code);
			return c;
		}

		/// <summary>
		/// Checks the post against the patient, provider, facility, case and code catalogs, stores
		/// it as a charge batch and marks its appointment's charges sent.
		/// </summary>
		object[] PutBilling(MobileSession s, FhMessage r)
		{
			var p = s.Practice;
			var post = r.GetArg<JObject>(0);
			var pat = PatientByChart(p, (string)post["ChartID"]);
			string provider = (string)post["ProviderID"] ?? "", facility = (string)post["Facility"] ?? "";
			if (!Arr(p, "Providers").Any(x => (string)x["UserId"] == provider))
				throw new Fault("BADCHARGE", "Unknown provider '" + provider + "'");
			if (facility != "" && !Arr(p, "Facilities").Any(x => (string)x["Code"] == facility))
				throw new Fault("BADCHARGE", "Unknown facility '" + facility + "'");
			int caseNo = (int?)post["CaseNumber"] ?? -1;
			if (caseNo >= 0 && !Arr(pat, "Cases").Any(c => (int)c["CaseNumber"] == caseNo))
				throw new Fault("BADCHARGE", "Case " + caseNo + " does not belong to the patient");
			var details = (post["Details"] as JArray ?? new JArray()).Cast<JObject>().ToList();
			var procs = details.Where(d => !string.IsNullOrEmpty((string)d["ProcedureCode"])).ToList();
			if (procs.Count == 0)
				throw new Fault("BADCHARGE", "At least one procedure is required");
			foreach (var d in procs)
			{
				CatalogEntry("ProcedureCodes", (string)d["ProcedureCode"]);
				if (((decimal?)d["Units"] ?? 0m) <= 0m)
					throw new Fault("BADCHARGE", "Units must be more than zero for " + d["ProcedureCode"]);
				foreach (var dx in d["DiagnosisCodes"] as JArray ?? new JArray())
					CatalogEntry("DiagnosisCodes", (string)dx);
			}

			var charges = Arr(p, "Charges");
			post["BatchId"] = charges.Count + 1;
			post["PostedBy"] = s.User["UserId"];
			post["Posted"] = DateTime.Now;
			charges.Add(post);
			int apptId = (int?)post["AppointmentId"] ?? 0;
			if (apptId > 0)
				ApptById(p, apptId)["ChargesSent"] = true;
			return A(true);
		}

		#endregion

		#region Store helpers

		IEnumerable<JObject> Practices() { return Root["Practices"].Cast<JObject>(); }

		JObject PracticeByKey(string apiKey)
		{
			var p = Practices().FirstOrDefault(x => (string)x["ApiKey"] == apiKey);
			if (p == null)
				throw new Fault("BADKEY", "Unknown API key");
			return p;
		}

		static JObject UserById(JObject p, string userId)
		{
			var u = Arr(p, "Users").Cast<JObject>().FirstOrDefault(x => string.Equals((string)x["UserId"], userId, StringComparison.OrdinalIgnoreCase));
			if (u == null)
				throw new Fault("NOTFOUND", "Unknown user " + userId);
			return u;
		}

		/// <summary>
		/// The array (or object) under name, made empty when the seed has none, so what a request
		/// adds is kept there.
		/// </summary>
		static JArray Arr(JObject o, string name)
		{
			if (!(o[name] is JArray a))
				o[name] = a = new JArray();
			return a;
		}

		static JObject Obj(JObject o, string name)
		{
			if (!(o[name] is JObject a))
				o[name] = a = new JObject();
			return a;
		}

		static JToken Value(JToken t) { return t == null || t.Type == JTokenType.Null ? null : t; }

		/// <summary>
		/// Times are kept and sent as local wall-clock times with no zone (Unspecified).
		/// </summary>
		static DateTime Date(JToken t)
		{
			if (t == null || t.Type == JTokenType.Null)
				return DateTime.MinValue;
			var d = t.Type == JTokenType.Date ? (DateTime)t : DateTime.Parse((string)t, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			return DateTime.SpecifyKind(d.Kind == DateTimeKind.Utc ? d.ToLocalTime() : d, DateTimeKind.Unspecified);
		}

		#endregion
	}
}
