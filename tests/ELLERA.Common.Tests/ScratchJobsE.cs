using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ELLERA.Common.Tests
{
    public class ScratchJobsE
    {
        [Fact]
        public void Scratch()
        {
            using (var app = new AppSession())
            {
                var cmds = File.ReadAllLines("/tmp/jobsE-scratch.txt");
                var run = app.Run(cmds.Contains("--phone"), AppSession.Login(AppSession.RiversideKey, AppSession.RiversideCode, "frontdesk", "Welcome123").Concat(cmds.Where(c => c != "--phone")).ToArray());
                File.WriteAllText("/tmp/jobsE-scratch.out", run.ToString() + "\n=====\n" + app.Practice(AppSession.RiversideKey).ToString());
            }
        }
    }
}
