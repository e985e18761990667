/*
 * STAND-IN: starts the practice server stand-in from the command line:
 *   dotnet run --project stubs/Server -- <port> [seed file]
 * and serves until the process is stopped (Ctrl+C or a signal).
 */
using System;
using System.Threading;

namespace Server
{
	static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length < 1 || !int.TryParse(args[0], out int port))
			{
				Console.Error.WriteLine("usage: Server <port> [seed file]");
				return 2;
			}
			var server = new PracticeServer();
			server.Start(port, args.Length > 1 ? args[1] : null);
			Console.WriteLine("practice server stand-in: cloud " + server.CloudUrl + ", staging " + server.StagingUrl);
			var stop = new ManualResetEventSlim();
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
			AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
			stop.Wait();
			server.Stop();
			return 0;
		}
	}
}
