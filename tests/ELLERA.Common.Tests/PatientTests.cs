/*
 * Tests cover patient search, quick add with its duplicate-name check, and patient intake at the
 * Riverside practice. They build command scripts from helpers: FrontDesk prepends a front-desk
 * login, NewAppointment adds an appointment to open the patient search, and IntakeWalk scripts one
 * intake on an appointment. After each run, the tests check the transcript and the patient and
 * intake records the server stored. Patients and Nth are read-back helpers, for stored patients by
 * name and for the nth screen after a repeated command.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ELLERA.Common.Tests
{
    /// <summary>Jobs 14-16: search patients and see one, quick add with the duplicate check, patient intake.</summary>
    public class PatientTests
    {
        /// <summary>
        /// Every script starts with the front-desk login, so the commands passed in run on the page
        /// that follows it.
        /// </summary>
        static string[] FrontDesk(params string[] commands) =>
            AppSession.Login(AppSession.RiversideKey, AppSession.RiversideCode, "frontdesk", "Welcome123").Concat(commands).ToArray();

        // a new appointment in Dr. Patel's last slot today; the patient search opens on it
        static string[] NewAppointment(params string[] commands) =>
            FrontDesk(new[] { "tap Schedule Appt", "tap Select Provider", "pick 16 Patel, Raj", "tap 3:40p", "tap ADD" }.Concat(commands).ToArray());

        /// <summary>
        /// The name match is exact and case-sensitive, so these lookups also check that lowercase
        /// input such as "john" was stored capitalized.
        /// </summary>
        static JObject[] Patients(AppSession app, string first, string last) =>
            app.Practice(AppSession.RiversideKey)["Patients"].Select(p => (JObject)p["Info"])
                .Where(p => (string)p["FirstName"] == first && (string)p["LastName"] == last).ToArray();

        /// <summary>
        /// The index n is zero-based over every step with that exact command; ElementAt throws if
        /// the command occurs n times or fewer.
        /// </summary>
        static string Nth(Transcript run, string command, int n) => run.Steps.Where(s => s.Key == command).ElementAt(n).Value;

        [Fact]
        public void SearchOnThePhoneShowsTheChosenPatientsDetails()
        {
            using (var app = new AppSession())
            {
                var run = app.Run(true, FrontDesk("tap nav_icon_search.png", "type \"Search\": Miller", "answer OK", "tap Cancel",
                    "tap nav_icon_search.png", "type \"Search\": Jones", "tap Mary", "tap pc_closed.png"));
                // The search for a common surname finds more matches than the limit, so the app
                // warns before showing the list.
                Assert.True(run.After("type \"Search\": Miller").Contains("Only the first 15 will be displayed"), run.ToString());
                // After OK, exactly 15 result rows must be listed.
                Assert.Equal(15, run.After("answer OK").Split('\n').Count(l => l.Contains("Miller, ")));
                // Cancel or a patient without an appointment asks for no appointment detail that fails
                Assert.DoesNotContain("alert", run.After("tap Cancel"));
                Assert.Contains("Jones, Timothy | 7/2/2012 | (555) 201-3344", run.After("type \"Search\": Jones"));
                var detail = run.After("tap pc_closed.png");
                Assert.DoesNotContain("alert", run.After("tap Mary"));
                // The detail must show the patient's demographics, insurance, diagnosis and the
                // note warning, because no appointment was selected.
                foreach (var text in new[] { "Mary A Jones", "3/14/1975", "12 Oak Street", "Diabetes management", "BCB123456789", "E11.9", "You must select an appointment to edit a note!" })
                    Assert.True(detail.Contains(text), text + "\n" + run);
            }
        }

        [Fact]
        public void QuickAddOfADuplicateNameKeptAsNewIsStoredWithANewChart()
        {
            using (var app = new AppSession())
            {
                // Mary Jones first fills the required patient field, then quick add enters a name,
                // birthdate and gender that match a stored patient.
                var run = app.Run(NewAppointment("type \"Search\": Jones", "tap Mary", "tap search_icon.png", "tap Add Patient",
                    "type First john", "type Last smith", "type mmddyyyy 11301980", "tap ○ Male", "type 8888888888 5551112222", "type 11 5553334444",
                    "tap Done", "tap (555) 333-4444", "tap Done"));
                Assert.True(run.After("tap Mary").Contains("Entry \"Please select (required)\": Mary Jones"), run.ToString());
                // The first Done finds the same name, birthdate and gender already stored and
                // shows the duplicate dialog instead of saving.
                Assert.Contains("Duplicate Patient Names", Nth(run, "tap Done", 0));
                Assert.Contains("There is another patient with the same name, birthdate and gender", Nth(run, "tap Done", 0));
                Assert.Contains("Entry \"Please select (required)\": John Smith", run.Last);
                // Single requires exactly one John Smith with chart SMIJO002, which confirms the
                // duplicate was stored as a separate new chart.
                var added = Patients(app, "John", "Smith").Single(p => (string)p["ChartId"] == "SMIJO002");
                Assert.Equal("Male", (string)added["Gender"]);
                // The ten typed digits are stored formatted, for example 5551112222 as (555)
                // 111-2222.
                Assert.Equal("(555) 111-2222", (string)added["HomePhone"]);
                Assert.Equal("(555) 333-4444", (string)added["PrimaryPhone"]);
            }
        }

        [Fact]
        public void QuickAddChecksItsFieldsAndTakesANewNameOrAnExistingDuplicate()
        {
            using (var app = new AppSession())
            {
                // The script enters an impossible birthdate and then a valid one. It tries a
                // five-digit home phone and a three-digit mobile, then clears the mobile and
                // saves. A second quick add follows, with a duplicate name and no phones.
                var run = app.Run(NewAppointment("tap Add Patient", "type First zoe", "type Last quinn", "type mmddyyyy 13451980", "tap ○ Female",
                    "type mmddyyyy 02281985", "type 8888888888 55512", "tap Done", "answer OK", "type 8888888888 5551112222", "type 11 555",
                    "tap Done", "answer OK", "type 11 ", "tap Done", "tap search_icon.png", "tap Add Patient", "type First john", "type Last smith",
                    "type mmddyyyy 11301980", "tap ○ Male", "tap Done", "tap (555) 222-2000", "tap Done"));
                // Month 13 in the birthdate disables Done until a valid date replaces it.
                Assert.True(run.After("tap ○ Female").Contains("(Done) (disabled)"), run.ToString());   // month 13
                Assert.DoesNotContain("(Done) (disabled)", run.After("type mmddyyyy 02281985"));
                // Each phone is checked on Done, one at a time: first the home phone, then after
                // OK the mobile.
                Assert.Contains("Home Phone Length must be 10 digits", Nth(run, "tap Done", 0));
                Assert.Contains("Mobile Phone Length must be 10 digits", Nth(run, "tap Done", 1));
                // no duplicate: stored at once, the home phone is the primary one
                Assert.DoesNotContain("Duplicate Patient Names", Nth(run, "tap Done", 2));
                Assert.Contains("Entry \"Please select (required)\": Zoe Quinn", Nth(run, "tap Done", 2));
                var zoe = Patients(app, "Zoe", "Quinn").Single();
                Assert.Equal("QUIZO000", (string)zoe["ChartId"]);
                // With no mobile number left, the home phone becomes the primary phone.
                Assert.Equal("(555) 111-2222", (string)zoe["PrimaryPhone"]);
                // an existing duplicate is taken as it is
                Assert.Contains("Duplicate Patient Names", Nth(run, "tap Done", 3));
                Assert.Contains("Entry \"Please select (required)\": John Smith", run.Last);
                // There are still only two John Smiths, so choosing the existing duplicate stores
                // no new patient.
                Assert.Equal(2, Patients(app, "John", "Smith").Length);
            }
        }

        [Fact]
        public void IntakeOfANewPatientIsSavedAfterTheStaffLogsIn()
        {
            using (var app = new AppSession())
            {
                // Intake is started from the search screen for a new patient. Each section is
                // continued first with missing data to see its errors, and the staff login at the
                // end is tried with a wrong password first.
                var run = app.Run(true, FrontDesk("tap nav_icon_search.png", "tap Intake", "tap Continue to next section", "answer OK",
                    "type First anna", "type Last baker", "type Street 5 elm street", "type City springfield", "type State il", "type Zip 62701",
                    "type (xxx)xxx-xxxx (555)123-4567", "type mm/dd/yyyy 04/05/1990", "pick Please Female", "tap Continue to next section",
                    "pick Please Retired", "tap Continue to next section", "toggle 9", "tap Continue to next section", "answer OK", "toggle 9",
                    "tap Continue to next section", "tap Continue to next section", "tap Continue to next section", "toggle 9",
                    "tap Continue to next section", "tap Review", "tap Accept", "tap Continue to next section", "tap I am Finished",
                    "type 10 frontdesk", "type 11 wrong", "tap Login", "answer OK", "type 11 Welcome123", "tap Login"));
                // The first Continue, with every field empty, must list all of the required-field
                // messages.
                var missing = Nth(run, "tap Continue to next section", 0);
                foreach (var text in new[] { "First Name is required.", "State is required.", "At least one phone number is required.", "Birthdate is required.", "Gender is required." })
                    Assert.True(missing.Contains(text), text + "\n" + run);
                Assert.Contains("Entry \"Street (required)\": 5 Elm Street", run.After("type Street"));   // title case
                // The typed state is upper-cased, as the street is title-cased.
                Assert.Contains("Entry \"State (xx) (required)\": IL", run.After("type State"));
                // The fourth Continue is on the guarantor section, which has its own required name
                // and phone.
                Assert.Contains("Guarantor First Name is required.", Nth(run, "tap Continue to next section", 3));
                Assert.Contains("At least one guarantor phone number is required.", Nth(run, "tap Continue to next section", 3));
                Assert.Contains("Invalid user name or password", Nth(run, "tap Login", 0));
                Assert.Contains("Front Desk", run.Last);
                var practice = app.Practice(AppSession.RiversideKey);
                var anna = Patients(app, "Anna", "Baker").Single();
                // The intake keeps the phone as typed in its mask format; quick add, by contrast,
                // formats bare digits.
                Assert.Equal("(555)123-4567", (string)anna["HomePhone"]);
                // Intakes are keyed by the chart id the new patient received, so the record can be
                // found only after the patient lookup.
                var intake = (JObject)practice["Intakes"][(string)anna["ChartId"]];
                Assert.Equal("Retired", (string)intake["EmploymentStatus"]);
                Assert.Equal(new[] { "Notice of Privacy Practices" }, intake["AcceptedForms"].ToObject<string[]>());
                // The first medical-history answer is true because of the toggle made in that
                // section.
                Assert.True((bool)intake["MedHistory"]["Questions"][0]["Answers"][0]["BoolAnswer"], intake.ToString());
            }
        }

        /// <summary>
        /// The script opens the appointment's intake, picks an employment status and steps through
        /// four sections. It then applies any history commands and steps through two more sections,
        /// finishes, and logs the staff member in. When save is false, toggle 12 is flipped before
        /// Login, and the test shows nothing is then stored for that appointment. Each walk issues
        /// seven Continue steps.
        /// </summary>
        static string[] IntakeWalk(string appointment, bool save, params string[] history) =>
            new[] { "tap " + appointment, "tap Patient Intake", "tap Continue to next section", "pick Please Retired" }
                .Concat(Enumerable.Repeat("tap Continue to next section", 4)).Concat(history)
                .Concat(Enumerable.Repeat("tap Continue to next section", 2))
                .Concat(new[] { "tap I am Finished", "type 10 frontdesk", "type 11 Welcome123" })
                .Concat(save ? new string[0] : new[] { "toggle 12" }).Concat(new[] { "tap Login" }).ToArray();

        [Fact]
        public void IntakeOfAnAppointmentsPatientOnTheTabletIsPrefilledAndSavedOnlyWhenAsked()
        {
            using (var app = new AppSession())
            {
                // Three walks run: the first patient is not saved, and the second patient is saved
                // twice, once with history answers and once with none.
                var run = app.Run(FrontDesk(new[] { "tap Select Provider", "tap Patel", "tap area" }
                    .Concat(IntakeWalk("Jones, Timothy", false)).Concat(IntakeWalk("Smith, John", true, "toggle 9", "type 10 penicillin"))
                    .Concat(IntakeWalk("Smith, John", true)).ToArray()));
                // The first intake form is filled in from the stored patient: name, address,
                // phone, birthdate and gender.
                var form = Nth(run, "tap Patient Intake", 0);
                foreach (var text in new[] { "First Name (required)\": Timothy", "Street (required)\": 12 Oak Street", "(555) 201-3344", "07/02/2012", "{Please Select (required): Male}" })
                    Assert.True(form.Contains(text), text + "\n" + run);
                Assert.Contains("Welcome Front Desk", run.Last);
                // Only the saved patient's row carries the completed-intake icon.
                Assert.Equal(new[] { "Smith, John" }, run.RowsWith("icon_pi_complete.png"));
                // reopened, the saved medical history answers come back and are saved again
                var history = Nth(run, "tap Continue to next section", 18);
                Assert.True(history.Contains("[9] <switch: on>") && history.Contains("Entry \"Please enter\": penicillin"), history);
                var practice = app.Practice(AppSession.RiversideKey);
                Assert.True((bool)practice["Intakes"]["SMIJO001"]["MedHistory"]["Questions"][0]["Answers"][0]["BoolAnswer"]);
                // The only intake stored is for SMIJO001, so the walk with save off stored
                // nothing.
                Assert.Equal(new[] { "SMIJO001" }, ((JObject)practice["Intakes"]).Properties().Select(p => p.Name).ToArray());
                Assert.Equal("Retired", (string)practice["Intakes"]["SMIJO001"]["EmploymentStatus"]);
                // The saved intake also marks appointment 8 as done.
                Assert.True((bool)practice["Appointments"].Single(a => (int)a["Id"] == 8)["IntakeDone"]);
                // Intake on an existing patient adds no patient; the count stays at the two John
                // Smiths.
                Assert.Equal(2, Patients(app, "John", "Smith").Length);
            }
        }

        [Fact]
        public void IntakeOfALytecPatientKeepsThePhonesWithinTheirFields()
        {
            using (var app = new AppSession())
            {
                var run = app.Run(AppSession.Login(AppSession.LakesideKey, AppSession.LakesideCode, "nurse", "Lakeside#1")
                    .Concat(new[] { "tap Select Resource", "tap Exam Room A", "tap area", "tap Taylor, Olivia", "tap Patient Intake" }).ToArray());
                // The stored phone is shown in the field's own mask format.
                Assert.True(run.Last.Contains("Entry \"(xxx)xxx-xxxx\": (555)810-2222"), run.ToString());
                // No length error may appear, so the prefilled phone fits within the field.
                Assert.DoesNotContain("Field length exceeded", run.Last);
            }
        }
    }
}
