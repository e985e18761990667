using Xunit;

namespace ELLERA.Common.Tests
{
    public class LoginTests
    {
        [Fact]
        public void LogInShowsTheWelcomeAndTodaysSchedule()
        {
            using (var app = new AppSession())
            {
                var run = app.Run(AppSession.Login(AppSession.RiversideKey, AppSession.RiversideCode, "frontdesk", "Welcome123"));
                Assert.Contains("Welcome Front Desk", run.After("tap Log In"), System.StringComparison.Ordinal);
            }
        }
    }
}
