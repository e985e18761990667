using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ELLERA.Common.Tests
{
    /// <summary>The app PIN: created at login, asked for on resume, and the ways out of it.</summary>
    public class PinTests
    {
        const StringComparison Exact = StringComparison.Ordinal;

        /// <summary>The keypad's touches for the digits: [1] is the PIN field, [2]..[10] the keys 1..9, [12] the key 0.</summary>
        static string[] Keys(string pin) => pin.Select(d => d == '0' ? "tap 12" : "tap " + (d - '0' + 1)).ToArray();

        static string[] Login(string user, string password) =>
            AppSession.Login(AppSession.RiversideKey, AppSession.RiversideCode, user, password);

        static JObject User(AppSession app, string id) =>
            (JObject)app.Practice(AppSession.RiversideKey)["Users"].First(u => (string)u["UserId"] == id);

        [Fact]
        public void LoginCreatesThePinEnteredTwiceAlike()
        {
            using (var app = new AppSession())
            {
                var run = app.Run(Login("drjones", "Riverside#1").Concat(Keys("1234")).Concat(Keys("1243")).Concat(Keys("1234")).ToArray());
                Assert.Contains("Create Pin", run.After("tap Log In"), Exact);
                Assert.True(run.Text.Contains("Re-Enter Pin", Exact) && run.Text.Contains("Pin Invalid. Try again 1/5", Exact), run.ToString());
                Assert.Contains("Welcome Dr. Jones", run.Last, Exact);
                Assert.Equal("1234", (string)User(app, "drjones")["Pin"]);
            }
        }

        [Fact]
        public void ResumeAsksForThePinAndRefusesAWrongOne()
        {
            using (var app = new AppSession())
            {
                var run = app.Run(Login("frontdesk", "Welcome123").Concat(new[] { "pause", "resume" }).Concat(Keys("9999")).Concat(Keys("1234")).ToArray());
                Assert.Contains("Enter Pin", run.After("resume"), Exact);
                Assert.Contains("Pin Invalid. Try again 1/5", run.Text, Exact);
                Assert.True(run.Last.Contains("Welcome Front Desk", Exact) && !run.Last.Contains("Pin", Exact), run.ToString());
            }
        }

        [Fact]
        public void FiveWrongPinsOrCancelLogTheUserOut()
        {
            using (var app = new AppSession())
            {
                var wrong = Enumerable.Repeat(Keys("9999"), 5).SelectMany(k => k);
                var run = app.Run(Login("frontdesk", "Welcome123").Concat(new[] { "pause", "resume" }).Concat(wrong)
                    .Concat(new[] { "show five", "type User drjones", "type Password Riverside#1", "tap Log In", "tap Cancel" }).ToArray());
                Assert.Contains("Pin Invalid. Try again 4/5", run.Text, Exact);
                Assert.True(run.After("show five").Contains("(Log In)", Exact) && !run.Text.Contains("Try again 5/5", Exact), run.ToString());
                Assert.Contains("Create Pin", run.After("tap Log In"), Exact);
                Assert.True(run.Last.Contains("(Log In)", Exact) && !run.Last.Contains("Welcome", Exact), run.ToString());
                Assert.Null((string)User(app, "drjones")["Pin"]);
            }
        }

        /// <summary>
        /// The server goes down and comes back while the new user is on the Create Pin page: saving the
        /// PIN finds the socket closed, logs in again with the stored credentials and sends it.
        /// </summary>
        [Fact]
        public async Task PinIsSavedAfterTheServerDroppedTheConnection()
        {
            using (var app = new AppSession())
            {
                var restart = Task.Run(() =>
                {
                    for (var end = DateTime.Now.AddMinutes(1); !(app.Practice(AppSession.RiversideKey)["LoginEvents"] is JArray e && e.Count > 0) && DateTime.Now < end; )
                        Thread.Sleep(20);
                    Thread.Sleep(1500);
                    app.Server.Stop();
                    app.Server.Start(app.Server.Port);
                });
                var run = app.Run(Login("drjones", "Riverside#1").Concat(Enumerable.Repeat("show", 8)).Concat(Keys("12341234")).ToArray());
                await restart;
                Assert.True(run.Last.Contains("Welcome Dr. Jones", Exact), run.ToString());
                // the restarted server knows nothing of the first login: the PIN reached it through a new one
                Assert.Equal("1234", (string)User(app, "drjones")["Pin"]);
            }
        }
    }
}
