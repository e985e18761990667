/*
 * Tests drive the app through AppSession.Run with scripted commands such as "tap", "type", "pick"
 * and "answer", then assert on the text the transcript holds after a given step and on the
 * practice records the server keeps, mostly its login events. Each test builds its own AppSession
 * inside a using block, so registered practices and server state never carry over between tests.
 * Reseed changes server state mid-test by rewriting the seed file and restarting the server on the
 * same port. SetHostVersion edits that seed, and LoginEvents reads back what a login left on the
 * server.
 */
using System;
using System.IO;
using System.Linq;
using ELLERA.Common.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ELLERA.Common.Tests
{
    /// <summary>The login page: registering, choosing and deleting practices, logging in and out, the privacy policy.</summary>
    public class LoginTests
    {
        /// <summary>
        /// Every substring check uses ordinal comparison, so case and punctuation in the expected
        /// text must match the screen exactly.
        /// </summary>
        const StringComparison Exact = StringComparison.Ordinal;

        /// <summary>Restarts the server stand-in on its port with the seed changed as given.</summary>
        static void Reseed(AppSession app, Action<JObject> change)
        {
            JObject seed;
            // DateParseHandling.None keeps date-like strings as plain strings, so ToString writes
            // them back in their original form instead of a reformatted DateTime.
            using (var reader = new JsonTextReader(new StreamReader(Server.PracticeServer.DefaultSeedPath)) { DateParseHandling = DateParseHandling.None })
                seed = JObject.Load(reader);
            change(seed);
            // The edited seed is written inside the session's Home folder, so it belongs to this
            // session only.
            var path = Path.Combine(app.Home, "seed.json");
            File.WriteAllText(path, seed.ToString());
            // The server is stopped before it starts again because the new instance reuses the
            // same port, which the app keeps connecting to; Start then reads the rewritten file.
            app.Server.Stop();
            app.Server.Start(app.Server.Port, path);
        }

        /// <summary>
        /// First throws if no practice carries the given ApiKey, so a wrong key fails the test
        /// while it is still setting up.
        /// </summary>
        static void SetHostVersion(JObject seed, string key, string version) =>
            seed["Practices"].First(p => (string)p["ApiKey"] == key)["HostVersion"] = version;

        /// <summary>
        /// A practice with no LoginEvents property yields null from the cast, and the empty array
        /// lets Single or Count fail as an assertion instead of throwing NullReferenceException.
        /// </summary>
        static JArray LoginEvents(AppSession app, string key) => (JArray)app.Practice(key)["LoginEvents"] ?? new JArray();

        [Fact]
        public void RegisterAddsThePracticeTheServerNamesOrTheTutorialPractice()
        {
            using (var app = new AppSession())
            {
                // Riverside is registered first, then the second practice is added by key and code
                // and logged into with the tutorial account.
                var run = app.Run(AppSession.Register(AppSession.RiversideKey, AppSession.RiversideCode)
                    .Concat(new[] { "tap Add Practice", "type key 123456789-1234-5432m", "type code 123654", "tap Save",
                                    "type User tutorial", "type Password tutorial", "tap Log In" }).ToArray());
                var saved = run.After("tap Save");
                Assert.True(saved.Contains("{Select a practice: TUTORIAL PRACTICE MS25}", Exact) && saved.Contains("- Riverside Family Medicine", Exact)
                    && saved.Contains("Entry \"User name\"", Exact), run.ToString());
                // the tutorial practice is stored under its placeholder key, which the server knows
                Assert.Contains("Welcome Tutorial User", run.After("tap Log In"), Exact);
                // Exactly one login event must be recorded for that key, which shows the login
                // went to the tutorial practice and not to Riverside.
                Assert.Single(LoginEvents(app, "TUTORIAL-API-KEY-PLACEHOLDER-M"));
            }
        }

        [Fact]
        public void RegisterRefusesWithNoServerABadCodeOrAHostTooOld()
        {
            using (var app = new AppSession())
            {
                // With the server stopped, registration can only fail at the connection step.
                app.Server.Stop();
                var offline = app.Run(AppSession.Register(AppSession.RiversideKey, AppSession.RiversideCode));
                Assert.Contains("Connection failed.  Please make sure you are connected to the Internet.", offline.Last, Exact);
                // Reseed brings the server back up with Lakeside's host version lowered below the
                // accepted range.
                Reseed(app, seed => SetHostVersion(seed, AppSession.LakesideKey, "2.9.9.0"));
                // The wrong code is refused and dismissed with OK, and then Lakeside registers;
                // its key and code are right, so only the host version can cause the refusal.
                var run = app.Run(AppSession.Register(AppSession.RiversideKey, "111111")
                    .Concat(new[] { "answer OK" }).Concat(AppSession.Register(AppSession.LakesideKey, AppSession.LakesideCode)).ToArray());
                // Only the first Save step is checked, since the later one belongs to the Lakeside
                // registration.
                Assert.Contains("Invalid API key or registration code", run.Steps.First(s => s.Key == "tap Save").Value, Exact);
                var old = run.Last;
                // A host that is too old leaves the practice picker and Cancel both disabled, so
                // the user cannot go on past the message.
                Assert.True(old.Contains("mobile host of this practice (version 2.9.9.0) is not supported", Exact)
                    && old.Contains("{Select a practice: } (disabled)", Exact) && old.Contains("(Cancel) (disabled)", Exact), run.ToString());
            }
        }

        [Theory]
        [InlineData("A1B2C3D4E-5678-90ABl", "3.0", null)]
        [InlineData("A1B2C3D4E-5678-90ABL", "2.9.9.0", "not supported")]
        [InlineData("F7G4B88BF-4005-13BBM", "", "not supported")]
        [InlineData("F7G4B88BF-4005-13BBX", "3.0.214.0", "does not belong")]
        public void SystemVersionGate(string key, string hostVersion, string refusal)
        {
            // ValidateSystemVersion returns null to accept and otherwise a message. A null refusal
            // in the data expects acceptance; otherwise the message must contain the given phrase.
            // The third row shows an empty version is refused, and the fourth shows a new enough
            // version can still be refused because of the key.
            var message = SystemEnumConverter.ValidateSystemVersion(key, hostVersion);
            if (refusal == null)
                Assert.Null(message);
            else
                Assert.Contains(refusal, message, Exact);
        }

        [Fact]
        public void ChoosingAPracticeShowsItsServiceVersionAndLogsInThere()
        {
            using (var app = new AppSession())
            {
                // Two practices are registered, then the picker's first entry, Riverside, is
                // chosen before logging in.
                var run = app.Run(AppSession.Register(AppSession.RiversideKey, AppSession.RiversideCode)
                    .Concat(new[] { "tap Add Practice" }).Concat(AppSession.Register(AppSession.HilltopKey, AppSession.HilltopCode))
                    .Concat(new[] { "pick 1 Riverside Family Medicine", "type User frontdesk", "type Password Welcome123", "tap Log In" }).ToArray());
                // After the second save, the page shows one service version; after picking
                // Riverside it must show another. This shows the label follows the selected
                // practice.
                Assert.Contains("Service version 3.0.150.0", run.After("tap Save"), Exact);
                var picked = run.After("pick");
                Assert.True(picked.Contains("{Select a practice: Riverside Family Medicine}", Exact) && picked.Contains("Service version 3.0.214.0", Exact), run.ToString());
                Assert.Contains("Welcome Front Desk", run.Last, Exact);
                // The single login event stored under Riverside's key proves the login used the
                // picked practice.
                Assert.Equal("frontdesk", (string)LoginEvents(app, AppSession.RiversideKey).Single()["UserId"]);
            }
        }

        [Fact]
        public void DeletingAPracticeAsksFirstAndTheLastOneLeadsBackToAdding()
        {
            using (var app = new AppSession())
            {
                // With two practices, the first delete is declined; the next two are confirmed,
                // which empties the list.
                var run = app.Run(AppSession.Register(AppSession.RiversideKey, AppSession.RiversideCode)
                    .Concat(new[] { "tap Add Practice" }).Concat(AppSession.Register(AppSession.LakesideKey, AppSession.LakesideCode))
                    .Concat(new[] { "tap Delete Practice", "answer No", "tap Delete Practice", "answer Yes", "tap Delete Practice", "answer Yes" }).ToArray());
                // The first confirmation must name Lakeside, the practice added last and so still
                // selected.
                Assert.Contains("<alert: Delete Practice?>\n  Lakeside Clinic", run.Steps.First(s => s.Key == "tap Delete Practice").Value, Exact);
                Assert.Contains("- Lakeside Clinic", run.After("answer No"), Exact);
                var steps = run.Steps.Where(s => s.Key == "answer Yes").Select(s => s.Value).ToList();
                // After the first Yes, Riverside is selected and Lakeside is gone from the page.
                Assert.True(steps[0].Contains("{Select a practice: Riverside Family Medicine}", Exact) && !steps[0].Contains("Lakeside", Exact), run.ToString());
                // Deleting the last practice returns to the practice key entry, the registration
                // form.
                Assert.True(steps[1].Contains("Entry \"Practice key", Exact) && !steps[1].Contains("Riverside", Exact), run.ToString());
            }
        }

        [Fact]
        public void LogInFollowsTheRedirectAndShowsABadPassword()
        {
            using (var app = new AppSession())
            {
                // Hilltop is served on the other endpoint: the first answer is a WRONGONE redirect
                var run = app.Run(AppSession.Login(AppSession.HilltopKey, AppSession.HilltopCode, "hilltop", "hilltop#1")
                    .Concat(new[] { "answer OK", "type Password Hilltop#1", "tap Log In" }).ToArray());
                // The first password differs from the stored one only in case, and it must be
                // refused.
                Assert.True(run.Steps.First(s => s.Key == "tap Log In").Value.Contains("Invalid user name or password", Exact), run.ToString());
                Assert.True(run.Last.Contains("Welcome Dr. Hill", Exact), run.ToString());
                // Only one login event is stored, for the user hilltop, after the retry with the
                // right password.
                Assert.Equal("hilltop", (string)LoginEvents(app, AppSession.HilltopKey).Single()["UserId"]);
            }
        }

        [Fact]
        public void LogOutReturnsToTheLoginPageAndResumeAsksNoPin()
        {
            using (var app = new AppSession())
            {
                var run = app.Run(AppSession.Login(AppSession.RiversideKey, AppSession.RiversideCode, "frontdesk", "Welcome123")
                    .Concat(new[] { "tap nav_icon_exit", "pause", "resume" }).ToArray());
                Assert.Contains("Welcome Front Desk", run.After("tap Log In"), Exact);
                // Logging out keeps the user name filled in on the login page.
                Assert.Contains("Entry \"User name\": frontdesk", run.After("tap nav_icon_exit"), Exact);
                // With no one logged in, resume must show the login page and not the PIN prompt.
                Assert.True(run.Last.Contains("(Log In)", Exact) && !run.Last.Contains("Enter Pin", Exact), run.ToString());
            }
        }

        [Fact]
        public void PrivacyPolicyOpensInTheBrowser()
        {
            using (var app = new AppSession())
            {
                var run = app.Run("tap Privacy Policy");
                // Only the Android VIEW intent recorded on the last screen is checked, not any
                // page content.
                Assert.Contains("android.intent.action.VIEW dat=http://www.vendor.example/mobile/privacy/privacypolicy.html", run.Last, Exact);
            }
        }
    }
}
