// Stand-in for the app's servers: runs the web backend stand-in (WebBackend) and the teacher's classroom server
// stand-in (ClassroomServer) on loopback until Ctrl-C or the end of the input; each input line is a teacher's action.
// dotnet run --project stubs/Server -- [--http PORT] [--class-port PORT] [--class-name NAME]
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i]] = args[i + 1];
            }
            var backend = WebBackend.Start(int.Parse(options.GetValueOrDefault("--http", "0")));
            var className = options.GetValueOrDefault("--class-name", backend.Accounts[0].classroom);
            var children = backend.Accounts.Where(a => a.classroom == className).Select(a => new ClassChild { uid = a.uid, name = a.name }).ToList();
            var classroom = new ClassroomServer(className, int.Parse(options.GetValueOrDefault("--class-port", "0")), children);
            classroom.Start();
            Console.WriteLine("web backend: " + backend.Url + "/iknow/app/piano/ (http port " + backend.Port + ")");
            Console.WriteLine("classroom " + className + ": tcp port " + classroom.Port);

            var done = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; done.Set(); };
            var input = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    classroom.HandleTeacherLine(line);
                }
                done.Set();
            });
            input.IsBackground = true;
            input.Start();
            done.WaitOne();
            classroom.Stop();
            backend.Stop();
        }
    }
}
