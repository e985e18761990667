/*
 * Tests drive the app with scripted command lists (a login followed by taps, typed text and dialog
 * answers) through `AppSession.Run`, and get back a `Transcript` of the screens. Assertions check
 * the text of a chosen screen, using `After` for the screen following a command, `Last` for the
 * final one, `Steps` for a specific step and `Text` for the whole run. Some tests also read the
 * practice data held by `AppSession` to confirm whether a note was stored. One test opens a second
 * WebSocket client that locks an appointment before the app tries to save it.
 */
using System;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using FhirHose;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ELLERA.Common.Tests
{
    /// <summary>The home page: the day schedule, week at a glance, appointment details, notes, guarantor balances, calling the patient.</summary>
    public class ScheduleTests
    {
        /// <summary>
        /// Ordinal comparison makes every text check case-sensitive and culture-independent.
        /// </summary>
        const StringComparison Exact = StringComparison.Ordinal;

        /// <summary>
        /// Prepends the Riverside front-desk login commands, so each test's own commands run on the
        /// logged-in home page.
        /// </summary>
        static string[] Riverside(params string[] commands) =>
            AppSession.Login(AppSession.RiversideKey, AppSession.RiversideCode, "frontdesk", "Welcome123").Concat(commands).ToArray();

        /// <summary>Opens the provider/resource list, ticks the items and closes it.</summary>
        static string[] Choose(params string[] items) =>
            new[] { "tap Select" }.Concat(items.Select(i => "tap " + i)).Concat(new[] { "tap area" }).ToArray();

        /// <summary>
        /// Reads the stored note of the Riverside appointment with the given Id; `First` throws if
        /// no appointment has that Id.
        /// </summary>
        static string Note(AppSession app, int id) =>
            (string)app.Practice(AppSession.RiversideKey)["Appointments"].First(a => (int)a["Id"] == id)["Note"];

        /// <summary>
        /// Each text must appear in the screen; the failure message names the missing text and
        /// appends the whole transcript.
        /// </summary>
        static void Has(Transcript run, string screen, params string[] texts)
        {
            foreach (var text in texts)
                Assert.True(screen.Contains(text, Exact), "missing: " + text + "\n" + run);
        }

        /// <summary>
        /// The mirror of `Has`: each text must be absent from the screen.
        /// </summary>
        static void HasNot(Transcript run, string screen, params string[] texts)
        {
            foreach (var text in texts)
                Assert.False(screen.Contains(text, Exact), "unexpected: " + text + "\n" + run);
        }

        [Fact]
        public void DayScheduleByProviderAndByResource()
        {
            using (var app = new AppSession())
            {
                // tablet: [9] the next-day arrow, [8] the date (opens the calendar), [12] the next selected provider;
                // on the calendar [17] is the next month and [18] its first day
                DateTime tomorrow = DateTime.Today.AddDays(1), target = DateTime.Today.AddDays(2);
                // Reaches today+2 on the calendar, where day d is button 17+d. If today is the
                // 30th of a 31-day month, tomorrow is the 31st and the target is the 1st of the
                // next month, so the commands are "tap 17" and then "tap 18". Otherwise, for a
                // target of the 12th, only "tap 29" is sent.
                var pick = (target.Month != tomorrow.Month ? new[] { "tap 17" } : new string[0]).Concat(new[] { "tap " + (17 + target.Day) });
                // Selects two providers and moves focus to the next one. The next-day arrow moves
                // to tomorrow, and the calendar then jumps to the target day.
                var run = app.Run(Riverside(Choose("Jones", "Patel")).Concat(new[] { "tap 12", "tap 9", "tap 8" }).Concat(pick).ToArray());
                // Before any provider is selected, the home page shows none of Jones's
                // appointments.
                HasNot(run, run.After("tap Log In"), "Jones, Mary A");
                Has(run, run.After("tap area"), "Selected Providers", "8:30a | Jones, Mary A", "9:00a | Jones, Timothy", "12:00p | Lunch");
                // After focus moves, only Emily Jones's column is shown, so Timothy Jones's
                // appointment disappears.
                var jones = run.After("tap 12");
                Has(run, jones, "] Jones, Emily", "8:30a | Jones, Mary A");
                HasNot(run, jones, "Jones, Timothy");
                Has(run, run.After("tap 9"), "8:45a | Smith, John R");
                HasNot(run, run.After("tap 9"), "Jones, Mary A");
                // The final screen is the target day, where Mary Jones's visit is at 9:15 instead
                // of 8:30.
                Has(run, run.Last, "9:15a | Jones, Mary A");
                HasNot(run, run.Last, "Smith, John R");
                // the app started again keeps the selection and the provider in focus: [10] goes back to both
                run = app.Run("type Password Welcome123", "tap Log In", "tap 10");
                Has(run, run.After("tap Log In"), "] Jones, Emily", "8:30a | Jones, Mary A");
                Has(run, run.Last, "] Selected Providers", "9:00a | Jones, Timothy");
            }
            using (var app = new AppSession())
            {
                // Lakeside selects resources rather than providers. "tap 12" then focuses the
                // first resource, whose column excludes Rossi.
                var run = app.Run(AppSession.Login(AppSession.LakesideKey, AppSession.LakesideCode, "nurse", "Lakeside#1")
                    .Concat(Choose("Exam Room A", "Procedure")).Concat(new[] { "tap 12" }).ToArray());
                // Wright's appointment belongs to a resource that was not ticked, so it never
                // appears.
                Has(run, run.After("tap area"), "Selected Resources", "8:00a | Taylor, Olivia G", "12:00p | Staff meeting", "2:00p | Rossi, Sofia");
                HasNot(run, run.After("tap area"), "Wright, Marcus");
                Has(run, run.Last, "] Exam Room A", "Taylor, Olivia G");
                HasNot(run, run.Last, "Rossi, Sofia");
            }
        }

        [Fact]
        public void WeekAtAGlanceNeedsOneProviderInFocus()
        {
            using (var app = new AppSession())
            {
                // The calendar is tapped twice: first with no provider chosen, which is refused
                // and dismissed with OK, then after choosing Jones.
                var run = app.Run(true, Riverside(new[] { "tap nav_icon_calendar", "answer OK" }.Concat(Choose("Jones"))
                    .Concat(new[] { "tap nav_icon_calendar", "tap right_arrow_595959", "tap left_arrow_595959", "tap Brown" }).ToArray()));
                // `Steps` is searched by command, so `First` gets the refused attempt and `Last`
                // gets the week view.
                Has(run, run.Steps.First(s => s.Key == "tap nav_icon_calendar").Value, "You must have a single Provider in focus to view week at a glance.");
                var week = run.Steps.Last(s => s.Key == "tap nav_icon_calendar").Value;
                // `DayOfWeek` counts from Sunday as 0. On a Wednesday the 17th this subtracts 3,
                // giving Sunday the 14th and Saturday the 20th.
                var sunday = DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek);
                Has(run, week, "Sun " + sunday.Day, "Sat " + sunday.AddDays(6).Day, "(Jones, Mary A)", "(Nguyen, Anh)");
                Has(run, run.After("tap right_arrow"), "Sun " + sunday.AddDays(7).Day);
                // the first Brown appointment of this week (yesterday's, unless the week starts today) is shown on the home page
                Has(run, run.Last, "William Brown", DateTime.Today.DayOfWeek == DayOfWeek.Sunday ? "10:00 - 10:45 AM" : "10:00 - 10:20 AM");
                // The Brown appointment shown must not be marked done.
                HasNot(run, run.Last, "(Done)");
            }
        }

        [Fact]
        public void AppointmentDetailsBlockedTimeAndRepeatingAppointments()
        {
            using (var app = new AppSession())
            {
                // Opens a patient appointment, then a blocked-time entry, then a repeating
                // appointment, each replacing the details panel.
                var run = app.Run(Riverside(Choose("Jones")).Concat(new[] { "tap Mary", "tap Lunch", "tap Nguyen" }).ToArray());
                Has(run, run.After("tap Mary"), "Mary A Jones", "Follow-up", "Dr. Alan Reed - (555) 400-1000", "3/14/1975", "Springfield, IL 62701",
                    "Diabetes management", "BCBS01", "BCB123456789", "MCD0099", "1 | E11.9 | Type 2 diabetes mellitus", "3 | I10 |",
                    "Check A1c results. Discuss diet.");
                var lunch = run.After("tap Lunch");
                // Blocked time has no patient, so the note editor is disabled and explains why.
                Has(run, lunch, "  Lunch", "12:00 PM - 1:00 PM", "(Edit Note) (disabled)", "You must select an appointment with a patient to save a note!");
                HasNot(run, lunch, "Mary A Jones", "E11.9");
                // A repeating appointment with a patient still refuses note edits, with a
                // different message.
                Has(run, run.Last, "Anh Nguyen", "(Edit Note) (disabled)", "Cannot save note for repeating appointments.");
            }
        }

        [Fact]
        public void EditAndSaveANoteOnATablet()
        {
            using (var app = new AppSession())
            {
                // The first Save comes before any typing and is answered with OK; only the second
                // Save follows a change.
                var run = app.Run(Riverside(Choose("Jones")).Concat(new[] { "tap Mary", "tap Edit Note", "tap Save", "answer OK",
                    "type A1c Bring glucose log.", "tap Save" }).ToArray());
                Has(run, run.After("tap Edit Note"), "Edit Notes", "Editor \"\": Check A1c results. Discuss diet.");
                // The "no changes" alert belongs to the first Save, so it is looked for in the
                // whole transcript.
                Has(run, run.Text, "No changes detected.");
                Has(run, run.Last, "Bring glucose log.");
                HasNot(run, run.Last, "Edit Notes");
                // The typed text replaces the stored note of appointment 1 rather than being
                // appended to it.
                Assert.Equal("Bring glucose log.", Note(app, 1));
            }
        }

        [Fact]
        public void SaveANoteOnAPhone()
        {
            using (var app = new AppSession())
            {
                // On this layout the note is typed into a collapsible panel and saved with "Save
                // Note", not through the editor screen.
                var run = app.Run(true, Riverside(Choose("Jones")).Concat(new[] { "tap Mary", "tap pc_closed", "type A1c Phone note", "tap Save Note" }).ToArray());
                HasNot(run, run.Last, "alert");
                Assert.Equal("Phone note", Note(app, 1));
            }
        }

        /// <summary>Another session (a second client) holds the lock while the app saves.</summary>
        [Fact]
        public void ANoteOfAnAppointmentLockedElsewhereIsNotSaved()
        {
            using (var app = new AppSession())
            using (var other = new ClientWebSocket())
            {
                other.Options.RemoteCertificateValidationCallback = (s, c, ch, e) => true;
                // The second client talks to the same cloud URL the app uses.
                other.ConnectAsync(new Uri(app.Server.CloudUrl), CancellationToken.None).Wait();
                // Authenticates as another user, then locks appointment 1. Each argument after the
                // command name is pushed in order.
                foreach (var request in new[] { new object[] { "MOBILE.MSL.AUTH", AppSession.RiversideKey, "drjones", "Riverside#1" }, new object[] { "MOBILE.LOCK.APPOINTMENT", "1" } })
                {
                    var req = FhMessage.MakeRequest((string)request[0]);
                    foreach (var arg in request.Skip(1))
                        req.PushArg(arg);
                    other.SendAsync(Encoding.UTF8.GetBytes(req.Serialize()), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
                    var buffer = new byte[65536];
                    var got = other.ReceiveAsync(buffer, CancellationToken.None).Result;
                    // Both requests must be answered with "OK"; otherwise the lock is not in place
                    // and the rest of the test would prove nothing.
                    Assert.Equal("OK", FhMessage.Deserilize(Encoding.UTF8.GetString(buffer, 0, got.Count)).Type);
                }
                // The same edit flow as the tablet test, but the save must now be refused.
                var run = app.Run(Riverside(Choose("Jones")).Concat(new[] { "tap Mary", "tap Edit Note", "type A1c Changed.", "tap Save" }).ToArray());
                Has(run, run.Last, "Appointment is currently locked by another user.  Try Again.");
                // The refused save leaves the original note stored.
                Assert.Equal("Check A1c results. Discuss diet.", Note(app, 1));
            }
        }

        [Fact]
        public void GuarantorAccountBalances()
        {
            using (var app = new AppSession())
            {
                // The tapped balance is the guarantor total: 120.50 for Mary plus 45.00 for
                // Timothy gives 165.50.
                var run = app.Run(Riverside(Choose("Jones")).Concat(new[] { "tap Mary", "tap 165.50" }).ToArray());
                Has(run, run.Last, "Guarantor: JONMA000 - Mary Jones", "JONMA000 | Jones, Mary | ", "120.50", "JONTI000 | Jones, Timothy | ", "45.00",
                    "Guarantor Remainder Total");
            }
        }

        [Fact]
        public void CallThePatient()
        {
            using (var app = new AppSession())
            {
                // The contact icon offers each phone number as an answer, and choosing the cell
                // number dials it.
                var run = app.Run(Riverside(Choose("Jones")).Concat(new[] { "tap Mary", "tap pi_icon_contact", "answer Cell Phone: (555) 301-7788" }).ToArray());
                Has(run, run.After("tap pi_icon_contact"), "(Home Phone: (555) 201-3344)", "(Cell Phone: (555) 301-7788)");
                // Dialing opens a tel: link with the number's digits joined by dashes. The home
                // number, though offered, is never dialed.
                Has(run, run.Text, "tel:555-301-7788");
                HasNot(run, run.Text, "tel:555-201-3344");
            }
        }

        /// <summary>Medisoft 23: notes and guarantor details need a newer host.</summary>
        [Fact]
        public void OlderMedisoftRefusesNotesAndGuarantorDetails()
        {
            using (var app = new AppSession())
            {
                // Hilltop's host reports an older version, so both the note save and the guarantor
                // details are refused.
                var run = app.Run(true, AppSession.Login(AppSession.HilltopKey, AppSession.HilltopCode, "hilltop", "Hilltop#1")
                    .Concat(Choose("Hill")).Concat(new[] { "tap Mary", "tap pc_closed", "type A1c X", "tap Save Note", "answer OK", "tap 165.50" }).ToArray());
                // Saving notes has the higher version threshold (25), while guarantor details need
                // 24.
                Has(run, run.After("tap Save Note"), "Save Note is only available in Medisoft version 25 or higher.");
                Has(run, run.Last, "Guarantor details are only available with Medisoft version 24 or higher.");
                // The refused save leaves Hilltop's stored note unchanged.
                Assert.Equal("Check A1c results. Discuss diet.",
                    (string)app.Practice(AppSession.HilltopKey)["Appointments"].First(a => (int)a["Id"] == 1)["Note"]);
            }
        }
    }
}
