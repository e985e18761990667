/*
 * Drives the appointment slots page end to end. Each test opens its own AppSession, types a
 * command script and then checks two things: the screens in the transcript and the appointment
 * records the server holds afterwards. Slots puts login, Schedule Appt, the Provider or Resource
 * picker and a chosen name at the head of every script, so the test's own commands run on that day
 * view. Some tests change the seed through the AppSession constructor before the server starts.
 * One test opens a second WebSocket session and locks an appointment before the device runs.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Authentication;
using FhirHose;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using Xunit;

namespace ELLERA.Common.Tests
{
    /// <summary>The appointment slots page: booking in an open slot, changing, deleting, and the case of an appointment.</summary>
    public class AppointmentTests
    {
        /// <summary>
        /// Screen text must match character for character, with case and culture ignored by
        /// nothing.
        /// </summary>
        const StringComparison Exact = StringComparison.Ordinal;

        /// <summary>Log in and open Schedule Appt on the provider's (or resource's) day.</summary>
        static string[] Slots(string key, string code, string user, string password, string kind, string name) =>
            AppSession.Login(key, code, user, password).Concat(new[] { "tap Schedule Appt", "tap Select " + kind, "pick 16 " + name }).ToArray();

        /// <summary>
        /// Front-desk login at the provider-based practice, opened on the seeded provider's day;
        /// the test's commands follow the picker step.
        /// </summary>
        static string[] Riverside(params string[] commands) =>
            Slots(AppSession.RiversideKey, AppSession.RiversideCode, "frontdesk", "Welcome123", "Provider", "Jones, Emily").Concat(commands).ToArray();

        /// <summary>
        /// Same shape as Riverside but at the Lakeside practice, which books by resource, so the
        /// picker is the Resource one and the login is the nurse's.
        /// </summary>
        static string[] Lakeside(params string[] commands) =>
            Slots(AppSession.LakesideKey, AppSession.LakesideCode, "nurse", "Lakeside#1", "Resource", "Exam Room A").Concat(commands).ToArray();

        /// <summary>
        /// Reads the stored appointment list straight from the in-process server, not through the
        /// device; the cast expects every entry to be a JSON object.
        /// </summary>
        static JObject[] Appts(AppSession app, string key) => app.Practice(key)["Appointments"].Cast<JObject>().ToArray();

        /// <summary>
        /// Returns null when no stored appointment has that Id, which the delete checks rely on; if
        /// two share the Id, SingleOrDefault throws.
        /// </summary>
        static JObject Appt(AppSession app, string key, int id) => Appts(app, key).SingleOrDefault(a => (int)a["Id"] == id);

        /// <summary>
        /// Builds a local time on today's date, e.g. Today(8, 15) is 08:15 today, so stored times
        /// are expected to fall on the day the test runs.
        /// </summary>
        static DateTime Today(int hour, int minute) => DateTime.Today.AddHours(hour).AddMinutes(minute);

        /// <summary>The screen after the first command, from Schedule Appt on, that is exactly the text.</summary>
        static string First(Transcript run, string command) => run.Steps.SkipWhile(s => s.Key != "tap Schedule Appt").First(s => s.Key == command).Value;

        /// <summary>
        /// The script addresses fields by the index the transcript prints ("pick 11", "type 16"),
        /// so reordering the page's fields breaks these scripts.
        /// </summary>
        [Fact]
        public void BookingAnOpenSlotStoresTheAppointmentWithThePatientsNewestOpenCase()
        {
            using (var app = new AppSession())
            {
                var run = app.Run(Riverside("tap 8:15a", "tap ADD", "type 5 Garcia", "tap Garcia, Lucia", "pick 11 Follow-up", "type 16 Bring inhaler", "tap Save"));
                Assert.Contains("Lucia Garcia", run.After("tap Garcia"), Exact);
                // After the patient is picked, the case entry (field 7) is filled in with case 6;
                // the stored CaseNumber below confirms that this value is what gets saved.
                Assert.Contains("[7] Entry \"Please select\": 6 ", run.After("tap Garcia"), Exact);
                // The slot's 15 minutes give the length, so a start at 8:15 is stored with an end
                // at 8:30.
                Assert.True(run.Last.Contains("8:15a | 15 m | Lucia Maria Garcia | Follow-up", Exact), run.ToString());
                var a = Appt(app, AppSession.RiversideKey, 16);
                Assert.True(a != null, run.ToString());
                Assert.Equal(("GARLU000", "JON", "FU", 6, "Bring inhaler"), ((string)a["ChartId"], (string)a["ProviderCode"], (string)a["Reason"], (int)a["CaseNumber"], (string)a["Note"]));
                Assert.Equal((Today(8, 15), Today(8, 30)), ((DateTime)a["StartDateTime"], (DateTime)a["EndDateTime"]));
            }
        }

        /// <summary>
        /// Tapping field 4, the patient, on an existing appointment only raises a message, which
        /// "answer OK" dismisses before the reason is changed.
        /// </summary>
        [Fact]
        public void ChangingAnAppointmentMovesItAndKeepsThePatient()
        {
            using (var app = new AppSession())
            {
                var run = app.Run(Riverside("tap Mary Ann Jones", "tap EDIT", "tap 4", "answer OK", "pick 11 Sick Visit", "pick 6 11:00", "type 16 Moved later", "tap Save"));
                Assert.Contains("Edit Appointment", run.After("tap EDIT"), Exact);
                Assert.Contains("Check A1c results. Discuss diet.", run.After("tap EDIT"), Exact);
                Assert.Contains("You cannot change the Patient on an Existing Appointment", run.After("tap 4"), Exact);
                // Picking the Sick Visit reason sets the length field 12 to 20 minutes, so moving
                // the start to 11:00 stores an end at 11:20.
                Assert.Contains("[12] Entry \"\": 20", run.After("pick 11"), Exact);
                // The old 8:30 row of 30 minutes must be gone, which shows the appointment moved
                // rather than being copied.
                Assert.True(run.Last.Contains("11:00a | 20 m | Mary Ann Jones | Sick Visit", Exact) && !run.Last.Contains("8:30a | 30 m", Exact), run.ToString());
                var a = Appt(app, AppSession.RiversideKey, 1);
                Assert.Equal(("JONMA000", "SICK", "Moved later", 1), ((string)a["ChartId"], (string)a["Reason"], (string)a["Note"], (int)a["CaseNumber"]));
                Assert.Equal((Today(11, 0), Today(11, 20)), ((DateTime)a["StartDateTime"], (DateTime)a["EndDateTime"]));
            }
        }

        [Fact]
        public void DeletingAsksFirstAndRefusesARepeatingAppointment()
        {
            using (var app = new AppSession())
            {
                var run = app.Run(Riverside("tap Lucia Maria Garcia", "tap DELETE", "answer Yes", "tap Anh Nguyen", "tap DELETE", "answer OK", "tap EDIT"));
                // "tap DELETE" occurs twice in the script; First takes the first occurrence, the
                // screen for the deletable appointment, while After below returns the second.
                Assert.Contains("Delete Appointment for Garcia, Lucia M on ", First(run, "tap DELETE"), Exact);
                Assert.False(run.After("answer Yes").Contains("Lucia Maria Garcia", Exact), run.ToString());
                Assert.Null(Appt(app, AppSession.RiversideKey, 3));
                // This screen belongs to the repeating appointment: it shows the refusal and no
                // confirm dialog, and Id 6 stays stored.
                Assert.True(run.After("tap DELETE").Contains("Repeat Appointments cannot be deleted from mobile.", Exact) && !run.After("tap DELETE").Contains("Confirm Delete", Exact), run.ToString());
                Assert.NotNull(Appt(app, AppSession.RiversideKey, 6));
                Assert.Contains("Opened for viewing only.", run.Last, Exact);
                Assert.Contains("(Save) (disabled)", run.Last, Exact);
            }
        }

        [Fact]
        public void TheCaseIsPickedAmongClosedOnesOrCleared()
        {
            // a case of John Smith's that the server can't read, so the search for his cases fails
            using (var app = new AppSession(seed => ((JArray)seed["Practices"][0]["Patients"].Single(p => (string)p["Info"]["ChartId"] == "SMIJO000")["Cases"]).Add("unreadable")))
            {
                // The first half edits appointment 1, turns on closed cases with the switch in
                // field 20 and picks the closed knee case. The second half edits the patient whose
                // case list holds the bad entry and clears the case field with tap 19.
                var run = app.Run(Riverside("tap Mary Ann Jones", "tap EDIT", "tap 8", "show open", "toggle 20", "tap Knee", "tap Save",
                                            "tap John Robert Smith", "tap EDIT", "answer OK", "tap 8", "tap 19", "tap 10", "tap Save"));
                Assert.True(run.After("show open").Contains("1 | Diabetes management", Exact) && !run.After("show open").Contains("Knee", Exact), run.ToString());
                Assert.Contains("2 | Knee injury 2022 | Yes", run.After("toggle 20"), Exact);
                Assert.Contains("Knee injury 2022 (disabled)", run.After("tap Knee"), Exact);
                // The failed case search appears as an alert that the user dismisses, and no
                // transcript line starts with "! "; after that, field 4 still shows the
                // placeholder.
                Assert.True(run.After("tap EDIT").Contains("Unable to cast", Exact) && !run.Text.Contains("\n! ", Exact) && run.After("answer OK").Contains("Entry \"Please select\": 4 ", Exact)
                    && run.After("tap 8").Contains("Show Closed Cases", Exact), run.ToString());
                Assert.Equal(2, (int?)Appt(app, AppSession.RiversideKey, 1)["CaseNumber"]);
                // A cleared case is stored as an explicit JSON null rather than removed from the
                // record.
                Assert.Equal(JTokenType.Null, Appt(app, AppSession.RiversideKey, 2)["CaseNumber"].Type);
            }
        }

        [Fact]
        public void AResourceBasedPracticeBooksChangesAndDeletesByResource()
        {
            // Noah Taylor's appointment is kept under a case of his
            using (var app = new AppSession(seed =>
            {
                // Practices[1] is the Lakeside seed; the first patient's cases are copied onto the
                // second patient so that case 1, set on appointment 2, exists for its patient.
                var lakeside = seed["Practices"][1];
                lakeside["Patients"][1]["Cases"] = lakeside["Patients"][0]["Cases"].DeepClone();
                lakeside["Appointments"][1]["CaseNumber"] = 1;
            }))
            {
                // Field 8 caps at 99 and field 10 at 60, so typing 120, then 0, then 75 ends at 0
                // h 60 m, the 1 h booking stored from 8:45 to 9:45.
                var run = app.Run(Lakeside("tap 8:45a", "tap ADD", "type 5 Taylor", "tap Taylor, Olivia", "type 8 120", "type 8 0", "type 10 75", "pick 15 Yellow", "tap 18", "tap #FF8000", "tap Done", "tap Save",
                                           "tap Noah Taylor", "tap EDIT", "type 8 1", "pick 12 Okafor, Ade", "tap Save",
                                           "tap Olivia Grace Taylor", "tap DELETE", "answer Yes"));
                Assert.True(run.After("type 8 120").Contains("[8] Entry \"\": 99", Exact) && run.After("type 10").Contains("[10] Entry \"\": 60", Exact), run.ToString());
                // First gives the screen after the first Save, the new booking; After below gives
                // the last Save, the edited appointment.
                Assert.Contains("8:45a | 1 h  | Olivia Grace Taylor", First(run, "tap Save"), Exact);
                // Setting the hours field to 1 on the 20-minute appointment gives 1 h 20 m, so its
                // 8:30 start is stored with an end at 9:50.
                Assert.Contains("8:30a | 1 h 20 m | Noah Taylor", run.After("tap Save"), Exact);
                var appts = Appts(app, AppSession.LakesideKey);
                var added = appts.Single(a => (int)a["Id"] == 10);
                // A booking by resource stores the resource id and an empty provider code.
                Assert.Equal(("1001", "RES1", "", Today(8, 45), Today(9, 45)), ((string)added["ChartId"], (string)added["ResourceId"], (string)added["ProviderCode"], (DateTime)added["StartDateTime"], (DateTime)added["EndDateTime"]));
                Assert.Equal((255, 128, 0, 255, 255, 0), ((int)added["AppointmentColor"]["Red"], (int)added["AppointmentColor"]["Green"], (int)added["AppointmentColor"]["Blue"],
                    (int)added["AppointmentTextColor"]["Red"], (int)added["AppointmentTextColor"]["Green"], (int)added["AppointmentTextColor"]["Blue"]));
                var moved = appts.Single(a => (int)a["Id"] == 2);
                Assert.Equal(("OKAF", "RES1", Today(9, 50), 1), ((string)moved["ProviderCode"], (string)moved["ResourceId"], (DateTime)moved["EndDateTime"], (int?)moved["CaseNumber"]));
                // The tapped row was the seeded Id 1, not the new Id 10, which the Single above
                // still finds.
                Assert.DoesNotContain(appts, a => (int)a["Id"] == 1);
            }
        }

        [Fact]
        public void ANewAppointmentNeedsAPatientAndALengthAndAProviderNeedsSlots()
        {
            using (var app = new AppSession())
            {
                // The script first tries the case field, then Save with no patient. It then
                // overfills the length field 12, tries 0 and then -15 minutes, cancels, and
                // switches to a provider that has no slots.
                var run = app.Run(Riverside("tap 8:15a", "tap ADD", "tap 2", "tap 8", "answer OK", "tap Save", "answer OK",
                                            "tap 4", "type 5 Garcia", "tap Garcia, Lucia", "type 12 800", "type 12 0", "tap Save", "show zero", "answer OK",
                                            "type 12 -15", "tap Save", "answer OK", "tap Cancel",
                                            "tap Jones, Emily", "pick 52 Noslots, Sam"));
                Assert.Contains("You must select a patient before you can select a Case", run.After("tap 8"), Exact);
                Assert.Contains("You must specify the patient for the Appointment", First(run, "tap Save"), Exact);
                // The length field caps at 720 minutes.
                Assert.Contains("[12] Entry \"\": 720", run.After("type 12 800"), Exact);
                Assert.Contains("You must specify more than zero minutes for the Appointment", run.After("show zero"), Exact);
                // A negative length gets past the zero-minutes check and is refused only when the
                // save is attempted.
                Assert.Contains("Error saving appointment: The appointment must end after it starts", run.After("tap Save"), Exact);
                Assert.True(run.Last.Contains("Unable to add appointment slots for Provider.", Exact), run.ToString());
                // The stored count is unchanged at 15, so none of the refused saves stored
                // anything.
                Assert.Equal(15, Appts(app, AppSession.RiversideKey).Length);
            }
        }

        [Fact]
        public void MedisoftBefore24CanBookButNotChangeDeleteOrPickACase()
        {
            using (var app = new AppSession())
            {
                // At the Hilltop practice, edit and delete are refused with a message each, a new
                // booking can still be started, and the case field 8 is refused.
                var run = app.Run(Slots(AppSession.HilltopKey, AppSession.HilltopCode, "hilltop", "Hilltop#1", "Provider", "Hill, Grace")
                    .Concat(new[] { "tap Mary Ann Jones", "tap EDIT", "answer OK", "tap DELETE", "answer OK", "tap 8:00a", "tap ADD", "type 5 Smith", "tap 7", "tap 8" }).ToArray());
                Assert.Contains("Edit is only available in Medisoft version 24 or higher.", run.After("tap EDIT"), Exact);
                Assert.Contains("Delete is only available in Medisoft version 24 or higher.", run.After("tap DELETE"), Exact);
                Assert.True(run.Last.Contains("Case selection is only available with Medisoft version 24 or higher.", Exact), run.ToString());
                Assert.NotNull(Appt(app, AppSession.HilltopKey, 1));
            }
        }

        [Fact]
        public void AnAppointmentLockedByAnotherSessionIsNeitherChangedNorDeleted()
        {
            using (var app = new AppSession())
            using (var other = new WebSocket(app.Server.CloudUrl))
            {
                // Replies are queued, so each request blocks on Take for its own answer, in the
                // order the requests were sent.
                var replies = new BlockingCollection<FhMessage>();
                other.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
                other.OnMessage += (s, e) => replies.Add(FhMessage.Deserilize(e.Data));
                other.Connect();
                // Authenticates as a different user, then locks appointment 1. Each reply must
                // carry no error code before the next request is sent, so the lock is in place
                // before the device starts.
                foreach (var args in new[] { new object[] { "MOBILE.MSL.AUTH", AppSession.RiversideKey, "drjones", "Riverside#1", null, false }, new object[] { "MOBILE.LOCK.APPOINTMENT", "1" } })
                {
                    var req = FhMessage.MakeRequest((string)args[0]);
                    foreach (var arg in args.Skip(1))
                        req.PushArg(arg);
                    other.Send(req.Serialize());
                    Assert.Null(replies.Take().ErrCode);
                }
                // Both the delete and a moved save run into the lock, and each refusal is
                // dismissed with "answer OK".
                var run = app.Run(Riverside("tap Mary Ann Jones", "tap DELETE", "answer Yes", "answer OK", "tap Mary Ann Jones", "tap EDIT", "pick 6 11:00", "tap Save"));
                Assert.Contains("Appointment is currently locked by another user.  Try Again.", run.After("answer Yes"), Exact);
                Assert.Contains("Appointment is currently locked by another user.  Try Again.", run.Last, Exact);
                var a = Appt(app, AppSession.RiversideKey, 1);
                // The refused save leaves the 8:30 start as it was.
                Assert.Equal(Today(8, 30), (DateTime)a["StartDateTime"]);
            }
        }
    }
}
