// Stand-in for the app's web backend (paths below /iknow/app/piano): form POSTs in, JSON out, answers computed
// from the request, from the data files in Data/ and from what it keeps in memory while it runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Server
{
    public class Account
    {
        public string username;
        public string password;
        public int uid;
        public string name;
        public string classroom;
    }

    public class Upload
    {
        public string username;
        public int homeworkId;
        public string msg;
        public int score;
        public long bytes;
    }

    // Leaves Ctrl-C to the program (or the test run) that started the backend.
    class QuietLifetime : IHostLifetime
    {
        public Task WaitForStartAsync(CancellationToken cancellationToken) { return Task.CompletedTask; }
        public Task StopAsync(CancellationToken cancellationToken) { return Task.CompletedTask; }
    }

    public class WebBackend
    {
        const string Base = "/iknow/app/piano/";
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            IncludeFields = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        public int Port;
        public string Url;
        public List<Account> Accounts;
        public List<Upload> Uploads = new List<Upload>();

        JsonArray books;
        JsonArray homework;
        JsonObject latest;
        Dictionary<int, byte[]> zips = new Dictionary<int, byte[]>();
        Dictionary<string, Account> tokens = new Dictionary<string, Account>();
        Dictionary<string, SortedSet<string>> signIns = new Dictionary<string, SortedSet<string>>();
        Dictionary<string, int> practices = new Dictionary<string, int>();
        WebApplication app;

        /// <summary>Loads the data files, builds the course zips and listens on 127.0.0.1 (port 0: a free one).</summary>
        public static WebBackend Start(int port = 0)
        {
            var backend = new WebBackend();
            var dir = Path.Combine(AppContext.BaseDirectory, "Data");
            backend.Accounts = JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(Path.Combine(dir, "accounts.json")), Options);
            backend.books = JsonNode.Parse(File.ReadAllText(Path.Combine(dir, "textbook.json"))).AsArray();
            backend.homework = JsonNode.Parse(File.ReadAllText(Path.Combine(dir, "homework.json"))).AsArray();
            backend.latest = JsonNode.Parse(File.ReadAllText(Path.Combine(dir, "version.json"))).AsObject();
            for (var b = 0; b < backend.books.Count; b++)
            {
                var courses = backend.books[b]["courses"].AsArray();
                for (var c = 0; c < courses.Count; c++)
                {
                    if (Version(courses[c]) > 0)
                    {
                        backend.zips[(int)courses[c]["id"]] = CoursePackage.Build(b + 1, c + 1, Version(courses[c]));
                    }
                }
            }

            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.Services.AddSingleton<IHostLifetime, QuietLifetime>();
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
            backend.app = builder.Build();
            backend.app.Run(backend.Handle);
            backend.app.StartAsync().Wait();
            var address = backend.app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            backend.Port = new Uri(address).Port;
            backend.Url = "http://127.0.0.1:" + backend.Port;
            return backend;
        }

        public void Stop()
        {
            app.StopAsync().Wait();
        }

        /// <summary>The days (yyyy-MM-dd) the account signed in on.</summary>
        public List<string> SignIns(string username)
        {
            lock (this) return signIns.ContainsKey(username) ? signIns[username].ToList() : new List<string>();
        }

        public int PracticeCount(string username)
        {
            lock (this) return practices.ContainsKey(username) ? practices[username] : 0;
        }

        static int Version(JsonNode course)
        {
            return course["version"] == null ? 0 : (int)course["version"];
        }

        static int Int(IFormCollection form, string key)
        {
            int value;
            return int.TryParse(form[key].ToString(), out value) ? value : 0;
        }

        async Task Handle(HttpContext context)
        {
            var path = context.Request.Path.Value;
            if (!path.StartsWith(Base))
            {
                context.Response.StatusCode = 404;
                return;
            }
            path = path.Substring(Base.Length);
            if (path.StartsWith("music/") && path.EndsWith(".zip"))
            {
                int id;
                if (!int.TryParse(path.Substring(6, path.Length - 10), out id) || !zips.ContainsKey(id))
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                context.Response.ContentType = "application/zip";
                await context.Response.Body.WriteAsync(zips[id]);
                return;
            }
            var form = context.Request.HasFormContentType ? await context.Request.ReadFormAsync() : FormCollection.Empty;
            object answer;
            lock (this) answer = Answer(path, form, context.Request.Host.Value);
            if (answer == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            context.Response.ContentType = "application/json; charset=utf-8";
            await context.Response.WriteAsync(JsonSerializer.Serialize(answer, Options));
        }

        object Answer(string path, IFormCollection form, string host)
        {
            if (path == "login")
            {
                var account = Accounts.FirstOrDefault(a => a.username == form["username"].ToString());
                if (account == null || account.password != form["password"].ToString())
                {
                    return new JsonObject { ["state"] = 2 };
                }
                var token = Guid.NewGuid().ToString("N");
                tokens[token] = account;
                return new JsonObject { ["state"] = 1, ["token"] = token };
            }
            if (path == "version/update")
            {
                if (Int(form, "version") >= (int)latest["vesion"])
                {
                    return new JsonObject { ["state"] = 1 };
                }
                var answer = latest.DeepClone().AsObject();
                answer["state"] = 1;
                return answer;
            }
            if (path == "textbook/update")
            {
                var list = new JsonArray();
                foreach (var book in books)
                {
                    var courses = new JsonArray();
                    foreach (var course in book["courses"].AsArray())
                    {
                        courses.Add(new JsonObject { ["name"] = (string)course["name"], ["list"] = new JsonArray(new JsonObject { ["id"] = (int)course["id"] }) });
                    }
                    list.Add(new JsonObject { ["list"] = courses });
                }
                return new JsonObject { ["state"] = 1, ["list"] = list };
            }

            var user = tokens.GetValueOrDefault(form["token"].ToString());
            if (user == null)
            {
                return new JsonObject { ["state"] = 0 };
            }
            switch (path)
            {
                case "child/info":
                    return new JsonObject { ["state"] = 1, ["name"] = user.name, ["classroom"] = new JsonObject { ["name"] = user.classroom } };
                case "song/get":
                    var id = Int(form, "id");
                    var course = books.SelectMany(b => b["courses"].AsArray()).FirstOrDefault(c => (int)c["id"] == id);
                    if (course == null || !zips.ContainsKey(id) || Int(form, "version") >= Version(course))
                    {
                        return new JsonObject { ["result"] = 0 };
                    }
                    return new JsonObject { ["result"] = 1, ["music"] = host + Base + "music/" + id + ".zip" };
                case "homework/daily":
                    var items = new JsonArray();
                    foreach (var work in homework)
                    {
                        var item = work.DeepClone().AsObject();
                        item["progress"] = Progress(user, (int)work["id"], (int)work["times"]);
                        items.Add(item);
                    }
                    return new JsonObject { ["state"] = 1, ["list"] = items };
                case "homework/upload":
                    var homeworkId = Int(form, "id");
                    var done = homework.FirstOrDefault(w => (int)w["id"] == homeworkId);
                    var file = form.Files.GetFile("music");
                    if (done == null || file == null)
                    {
                        return new JsonObject { ["state"] = 0 };
                    }
                    Uploads.Add(new Upload { username = user.username, homeworkId = homeworkId, msg = form["msg"].ToString(), score = Int(form, "score"), bytes = file.Length });
                    return new JsonObject { ["state"] = 1, ["progress"] = Progress(user, homeworkId, (int)done["times"]), ["time"] = (int)done["times"] };
                case "bonus_point/daily/gain":
                    if (!signIns.ContainsKey(user.username))
                    {
                        signIns[user.username] = new SortedSet<string>();
                    }
                    signIns[user.username].Add(DateTime.Now.ToString("yyyy-MM-dd"));
                    return new JsonObject { ["state"] = 1 };
                case "bonus_point/daily/history":
                    var month = string.Format("{0:d4}-{1:d2}-", Int(form, "year"), Int(form, "month"));
                    var dates = new JsonArray();
                    foreach (var day in SignIns(user.username).Where(d => d.StartsWith(month)))
                    {
                        dates.Add(new JsonObject { ["date"] = day });
                    }
                    return new JsonObject { ["state"] = 1, ["list"] = dates };
                case "bonus_point/practice/gain":
                    practices[user.username] = PracticeCount(user.username) + 1;
                    return new JsonObject { ["state"] = 1 };
            }
            return null;
        }

        int Progress(Account user, int homeworkId, int times)
        {
            return Math.Min(times, Uploads.Count(u => u.username == user.username && u.homeworkId == homeworkId));
        }
    }
}
