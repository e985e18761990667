/*
 * Drives charge entry, review and posting, template editing and quick settings through AppSession,
 * and checks both the transcript screens and what the server stores: charges, templates, reason
 * links and appointment flags. One theory calls BillingPost.Validate directly, without a session.
 * Home logs in at the provider-based practice. Charges continues from a provider's schedule row
 * into Add Charges, and Editor opens the template editor from the home settings icon. Posted and
 * Detail read the stored charges back and flatten them, so that a whole post can be compared as
 * one sequence of strings.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using ELLERA.Common.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ELLERA.Common.Tests
{
    /// <summary>Charge entry from a superbill template, its review and post, template editing, quick settings.</summary>
    public class ChargeTests
    {
        /// <summary>
        /// Screen text must match character for character, with case and culture ignored by
        /// nothing.
        /// </summary>
        const StringComparison Exact = StringComparison.Ordinal;

        /// <summary>
        /// Every script here begins by registering and logging in as front desk at the
        /// provider-based practice.
        /// </summary>
        static string[] Home(params string[] commands) =>
            AppSession.Login(AppSession.RiversideKey, AppSession.RiversideCode, "frontdesk", "Welcome123").Concat(commands).ToArray();

        /// <summary>Dr. Jones's schedule today, the patient's appointment, Add Charges, then the commands.</summary>
        static string[] Charges(string patient, params string[] commands) =>
            Home(new[] { "tap Select Provider", "tap Jones, Emily", "tap (area)", "tap " + patient, "tap Add Charges" }.Concat(commands).ToArray());

        /// <summary>John Smith's sick visit: 99213 for J06.9 and R05, with a canned note.</summary>
        static readonly string[] SickVisit = { "tap low complexity", "tap J06.9", "tap R05", "tap Rest and fluids" };

        /// <summary>The template editor (home settings icon), then the commands.</summary>
        static string[] Editor(params string[] commands) => Home(new[] { "tap nav_icon_settings.png" }.Concat(commands).ToArray());

        /// <summary>
        /// Reads the practice record straight from the in-process server.
        /// </summary>
        static JObject Practice(AppSession app) => app.Practice(AppSession.RiversideKey);

        /// <summary>
        /// Yields an empty array when there is no Charges array yet, so Assert.Single fails on the
        /// count rather than on a null.
        /// </summary>
        static JArray Posted(AppSession app) => Practice(app)["Charges"] as JArray ?? new JArray();

        /// <summary>
        /// Flattens a detail to code/modifier/units/diagnoses/note. A 99213 row with 1 unit, no
        /// modifier and diagnoses J06.9 and R05 gives "99213//1/J06.9,R05/", and a row holding only
        /// a note gives "//0//Rest and fluids".
        /// </summary>
        static string Detail(JToken d) => (string)d["ProcedureCode"] + "/" + (string)d["ProcedureModifier1"] + "/" + (int)d["Units"] + "/"
            + string.Join(",", d["DiagnosisCodes"] ?? new JArray()) + "/" + (string)d["BillingNote"];

        [Fact]
        public void ChargesEnteredFromTheVisitsTemplateArePostedAndMarkTheAppointment()
        {
            using (var app = new AppSession())
            {
                // Picks facility NORTH in field 6, then adds a procedure to field 11 by search.
                // The first Submit opens the review and the second posts it.
                var run = app.Run(Charges("Smith, John R", SickVisit.Concat(new[] { "tap 6", "tap NORTH",
                    "tap 11", "tap Procedure", "type Enter vaccine", "tap search_icon.png", "tap Influenza", "tap Done", "tap Influenza", "tap Submit", "show review", "tap Submit" }).ToArray()));
                var entry = run.After("tap Add Charges");
                Assert.True(entry.Contains("Sick Visit | ▼", Exact) && entry.Contains("Rapid strep test | 87880", Exact), run.ToString());
                Assert.Contains("90686 | Influenza vaccine", run.After("tap search_icon.png"), Exact);
                var review = run.After("show review");
                Assert.True(review.Contains("Review Charges", Exact) && review.Contains("99213 - Office visit", Exact)
                    && review.Contains("90686 - Influenza", Exact) && review.Contains("NORTH - Riverside", Exact), run.ToString());
                Assert.Contains("Welcome Front Desk", run.Last, Exact);

                var post = (JObject)Assert.Single(Posted(app));
                // The post carries appointment 2's Id, chart and provider, the picked facility,
                // case 4 and the appointment's 9:00 start as DateFrom.
                Assert.Equal(new object[] { 2, "SMIJO000", "JON", "NORTH", 4, DateTime.Today.AddHours(9) },
                    new object[] { (int)post["AppointmentId"], (string)post["ChartID"], (string)post["ProviderID"], (string)post["Facility"], (int)post["CaseNumber"], (DateTime)post["DateFrom"] });
                // Both procedures carry both diagnoses, and the canned note posts as its own row
                // with 0 units.
                Assert.Equal(new[] { "99213//1/J06.9,R05/", "90686//1/J06.9,R05/", "//0//Rest and fluids" }, post["Details"].Select(Detail));
                // Posting also sets ChargesSent on the appointment record.
                Assert.True((bool)Practice(app)["Appointments"].First(a => (int)a["Id"] == 2)["ChargesSent"]);
                // the schedule ticks this row (and Brown's, sent before)
                Assert.Equal(new[] { "Smith, John R", "Brown, William" }, run.RowsWith("icon_bill_complete.png"));
            }
        }

        [Fact]
        public void TheReviewsChangesAreWhatIsPosted()
        {
            using (var app = new AppSession())
            {
                var yesterday = DateTime.Today.AddDays(-1);
                // In the review, modifier field 10 gets 25, units field 18 gets 2 and tapping 21
                // drops the J06.9 diagnosis. The overflow menu then changes the provider and the
                // date of service.
                var run = app.Run(Charges("Smith, John R", SickVisit.Concat(new[] { "tap Submit", "type 10 25", "type 18 2", "tap 21",
                    "tap more_vert_black.png", "tap Provider", "tap Patel, Raj", "tap more_vert_black.png", "tap Date Of Service",
                    "pick 5 " + yesterday.ToString("yyyy-MM-dd"), "tap Done", "show review", "tap Submit" }).ToArray()));
                var review = run.After("show review");
                Assert.True(review.Contains("Patel, Raj", Exact) && review.Contains(yesterday.ToString("MM/dd/yyyy") + " 9:00 AM", Exact)
                    && !review.Contains("J06.9", Exact), run.ToString());
                Assert.Contains("Welcome Front Desk", run.Last, Exact);

                var post = (JObject)Assert.Single(Posted(app));
                // The date moves back a day, but DateFrom keeps the appointment's 9:00 time.
                Assert.Equal(new object[] { "PAT", yesterday.AddHours(9) }, new object[] { (string)post["ProviderID"], (DateTime)post["DateFrom"] });
                Assert.Equal(new[] { "99213/25/2/R05/", "//0//Rest and fluids" }, post["Details"].Select(Detail));
            }
        }

        [Fact]
        public void OnAPhoneAReviewThatFailsValidationIsRefusedAndADeletedUnitsRowPostsOneUnit()
        {
            using (var app = new AppSession())
            {
                // A patient found by search has no appointment, so no provider; the review deletes the diagnosis, then the units; modifier 1 keeps two letters, upper-cased.
                var run = app.Run(true, Home("tap Find Patient", "type 5 Smith", "tap search_icon.png", "tap Smith, John | 11/30/1980 | (555) 333-1000",
                    "tap Add Charges", "tap low complexity", "tap 16", "tap J06.9", "tap Submit", "tap 25", "tap 22", "tap Submit", "show refused", "answer OK",
                    "tap Cancel", "tap Submit", "tap 3", "tap Jones, Emily", "tap 22", "type 9 gt5", "show review", "tap Submit"));
                var refused = run.After("show refused");
                // The two faults are listed in one alert, one per line, provider first and
                // diagnosis second.
                Assert.True(refused.Contains("<alert: Error>", Exact) && refused.Contains("No provider is selected.\nProcedure 99203 has no diagnosis.", Exact), run.ToString());
                Assert.True(!run.After("show review").Contains("Units", Exact) && run.Last.Contains("Find Patient", Exact), run.ToString());

                var post = (JObject)Assert.Single(Posted(app));
                // With no appointment behind it, the post carries AppointmentId 0 and the provider
                // picked in the review.
                Assert.Equal(new object[] { 0, "SMIJO000", "JON" }, new object[] { (int)post["AppointmentId"], (string)post["ChartID"], (string)post["ProviderID"] });
                Assert.Equal(new[] { "99203/GT/1/J06.9/" }, post["Details"].Select(Detail));
            }
        }

        /// <summary>
        /// Each row introduces one fault. The last row, with an empty expected string, shows that a
        /// valid post and a detail holding only a note produce no messages.
        /// </summary>
        [Theory]
        [InlineData("", "JON", "99213", 1, "No patient is selected.")]
        [InlineData("SMIJO000", "JON", null, 0, "At least one procedure must be selected.")]
        [InlineData("SMIJO000", "JON", "99213", 0, "Procedure 99213 needs more than 0 units.")]
        [InlineData("SMIJO000", "JON", "99213", 1, "")]
        public void BillingPostValidateNamesEachFault(string chart, string provider, string procedure, int units, string errors)
        {
            // When the procedure is null, the diagnoses are also null, so the "at least one
            // procedure" case has no procedure in either detail.
            var post = new BillingPost
            {
                ChartID = chart, ProviderID = provider, Details = new[]
                {
                    new BillingPostDetail { ProcedureCode = procedure, Units = units, DiagnosisCodes = procedure == null ? null : new[] { "I10" } },
                    new BillingPostDetail { BillingNote = "note" }
                }
            };
            // Messages are joined with newlines, the same form as the alert the phone test reads.
            Assert.Equal(errors, string.Join("\n", post.Validate()));
        }

        [Fact]
        public void ATemplateSavedAsANewNameAndLinkedToAReasonServesThatReasonsVisits()
        {
            using (var app = new AppSession())
            {
                // Adds a section titled Flu Season with its switch in field 6 on, then gives it a
                // procedure and canned text. It links the New Patient reason in field 7 and saves
                // as Flu Clinic. Going back, a visit with that reason then opens Flu Clinic.
                var run = app.Run(Editor("tap Add Section", "type 5 Flu Season", "toggle 6", "tap Done", "tap 60", "tap Procedure", "type Enter vaccine",
                    "tap search_icon.png", "tap Influenza", "tap Done", "tap 60", "tap Canned Text", "type 5 Bring shot record", "tap Done", "tap 63",
                    "pick 7 New Patient", "tap Save As", "type 5 Flu Clinic", "tap Done", "show saved", "tap Back",
                    "tap Select Provider", "tap Jones, Emily", "tap (area)", "tap Garcia, Lucia M", "tap Add Charges"));
                Assert.Contains("Flu Clinic | ▼", run.After("show saved"), Exact);
                var entry = run.After("tap Add Charges");
                Assert.True(entry.Contains("Flu Clinic | ▼", Exact) && entry.Contains("Flu Season", Exact) && entry.Contains("Bring shot record", Exact), run.ToString());

                var stored = Practice(app);
                // TemplateReasons maps a reason code to a template name.
                Assert.Equal("Flu Clinic", (string)stored["TemplateReasons"]["NEW"]);
                var xml = (string)stored["Templates"]["Flu Clinic"];
                // Singleline lets .* span line breaks; the pattern checks the new section, its
                // edit flag, the procedure code and the note text in that order, all before the
                // Notes section.
                Assert.True(Regex.IsMatch(xml, "<Title>Flu Season</Title>.*<AllowEditDuringChargeEntry>true</AllowEditDuringChargeEntry>.*<Code>90686</Code>.*Bring shot record.*<Title>Notes</Title>", RegexOptions.Singleline), xml);
                // Save As left the Default template untouched.
                Assert.DoesNotContain("Flu Season", (string)stored["Templates"]["Default"], Exact);
            }
        }

        [Fact]
        public void TemplateSavesThatBreakTheRulesAreRefused()
        {
            using (var app = new AppSession())
            {
                var before = Practice(app);
                // Names containing & or / are refused, linking a reason while editing Default is
                // refused, and saving as Knee is refused because the Injection reason is already
                // linked to Therapy.
                var run = app.Run(Editor("tap Save As", "type 5 Flu&Cold", "tap Done", "show amp", "answer OK", "type 5 Flu/Cold", "tap Done", "show slash", "answer OK", "tap Cancel",
                    "pick 7 Injection", "tap Save", "show default", "answer OK", "tap Save As", "type 5 Knee", "tap Done", "show linked"));
                Assert.Contains("The following character cannot be used in a template name: &", run.After("show amp"), Exact);
                Assert.Contains("The following character cannot be used in a template name: /", run.After("show slash"), Exact);
                Assert.Contains("The Default template can not be associated with a Reason.  Please use Save As instead.", run.After("show default"), Exact);
                Assert.Contains("The selected Reason is already associated with template: Therapy.", run.After("show linked"), Exact);

                var after = Practice(app);
                // Every refusal left the stored templates and reason links equal to the snapshot
                // taken before the run.
                Assert.True(JToken.DeepEquals(before["Templates"], after["Templates"]) && JToken.DeepEquals(before["TemplateReasons"], after["TemplateReasons"]));
            }
        }

        [Fact]
        public void QuickSettingsAreKeptAndTakeEffect()
        {
            using (var app = new AppSession())
            {
                var run = app.Run(Editor("tap Settings", "toggle 5", "toggle 7", "pick 9 5", "tap Done", "tap Settings", "show again", "tap Cancel", "tap Back", "show home",
                    "tap Select Provider", "tap Jones, Emily", "tap (area)", "tap Smith, John R", "tap Add Charges", "tap low complexity", "tap J06.9", "tap Submit"));
                var again = run.After("show again");
                // Reopening Settings shows the two switches and the picker value as they were
                // saved, along with the version text.
                Assert.True(again.Contains("[5] <switch: on>", Exact) && again.Contains("[7] <switch: off>", Exact) && again.Contains("{picker: 5}", Exact)
                    && again.Contains("3.0.214.0", Exact), run.ToString());
                // One of the toggles hides the Patient Intake entry on the home screen.
                Assert.DoesNotContain("Patient Intake", run.After("show home"), Exact);
                Assert.Contains("Welcome Front Desk", run.Last, Exact);
                // Only J06.9 was tapped and no canned text was chosen, so the post holds a single
                // procedure row and no note row.
                Assert.Equal(new[] { "99213//1/J06.9/" }, Assert.Single(Posted(app))["Details"].Select(Detail));
            }
        }

        [Fact]
        public void AnotherPracticeLacksTheActiveTemplateAndItsOlderHostTheNewerFeatures()
        {
            using (var app = new AppSession())
            {
                // Save As makes Flu Clinic the active template. Exiting and adding the Hilltop
                // practice then opens charge entry there, where no template of that name exists.
                var run = app.Run(Editor("tap Save As", "type 5 Flu Clinic", "tap Done", "tap Back", "tap nav_icon_exit.png", "tap Add Practice")
                    .Concat(AppSession.Login(AppSession.HilltopKey, AppSession.HilltopCode, "hilltop", "Hilltop#1")).Concat(new[] {
                    "tap Select Provider", "tap Hill, Grace", "tap (area)", "tap Smith, John R", "tap Add Charges", "answer OK", "show loaded", "tap 7", "show case", "answer OK",
                    "tap 15", "tap MultiLink Item", "show multilink", "answer OK", "tap Back", "tap nav_icon_settings.png", "show editor", "answer OK",
                    "tap Settings", "toggle 8", "show pull", "answer OK" }).ToArray());
                // The warning comes up on entry, and the Default template is loaded instead.
                Assert.Contains("The active template 'Flu Clinic' was not found on the server.  The Default template will be loaded instead.", run.After("tap Add Charges"), Exact);
                Assert.Contains("Default | ▼", run.After("show loaded"), Exact);
                Assert.Contains("Case selection is only available with Medisoft version 24 or higher.", run.After("show case"), Exact);
                // MultiLink items, like Pull Diagnosis below, are refused below version 25, while
                // case selection is refused below 24.
                Assert.Contains("only available in Medisoft version 25 or higher.", run.After("show multilink"), Exact);
                Assert.Contains("The active template 'Flu Clinic' was not found on the server.", run.After("show editor"), Exact);
                Assert.Contains("Pull Diagnosis is only available in Medisoft version 25 or higher.", run.After("show pull"), Exact);
                Assert.Contains("[8] <switch: off>", run.Last, Exact);   // refused, so not turned on
            }
        }

        [Fact]
        public void AUrlFieldOpensInTheBrowser()
        {
            using (var app = new AppSession())
            {
                var run = app.Run(Charges("Jones, Mary A", "tap Coding guide"));
                // The check looks for the Android VIEW intent line that the device prints for the
                // field's link.
                Assert.Contains("START {act=android.intent.action.VIEW dat=http://www.example.org/coding}", run.After("tap Coding guide"), Exact);
            }
        }
    }
}
