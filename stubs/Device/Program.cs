// Stand-in for the Android device: `dotnet run --project stubs/Device [-- --phone]` starts the app
// and reads one command a line from standard input (see README).
using System;
using System.Linq;

namespace Emulator
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var device = new AndroidDevice();
            Console.Write(device.Start(args.Contains("--phone")));
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (Console.IsInputRedirected)
                    Console.WriteLine(Environment.NewLine + "$ " + line);
                Console.Write(device.Command(line));
                if (line.Trim() == "quit")
                    return;
            }
        }
    }
}
