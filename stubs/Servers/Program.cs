// Stand-in for the game's servers as one console program: starts the MongoDB stand-in and the HTTP stand-in
// on loopback with the SERVERS_* settings and runs until Ctrl+C or SIGTERM.
using System.Runtime.InteropServices;

namespace Servers
{
    public static class Program
    {
        public static void Main()
        {
            int httpPort = Setting("SERVERS_HTTP_PORT", 5080);
            int mongoPort = Setting("SERVERS_MONGO_PORT", 27017);
            string dataPath = Path.GetFullPath(Environment.GetEnvironmentVariable("SERVERS_DATA_PATH") ?? "server-data");

            using var mongo = new MongoServer(mongoPort);
            string usersFile = Path.Combine(dataPath, "users.json");
            mongo.Users.LoadJson(usersFile);
            mongo.Users.Changed += () => mongo.Users.SaveJson(usersFile);
            mongo.Start();

            using var http = new GameHttpServer(dataPath, mongo.Users, httpPort);
            int tokenSeconds = Setting("SERVERS_TOKEN_SECONDS", 0);
            if (tokenSeconds > 0) http.Auth.TokenSeconds = tokenSeconds;
            http.Start();

            Console.WriteLine("Data folder: " + dataPath);
            Console.WriteLine("MongoDB stand-in: " + mongo.ConnectionString + " (database " + MongoServer.GameDatabase + ", collection " + MongoServer.UsersCollection + ")");
            Console.WriteLine("HTTP stand-in:    " + http.BaseUrl + "/");
            Console.WriteLine("GAME_MONGODB_URI=" + mongo.ConnectionString);
            Console.WriteLine("GAME_URL_MAP=\"" + http.UrlMap + "\"");

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context =>
            {
                context.Cancel = true;
                stop.Set();
            });
            stop.Wait();
            Console.WriteLine("Stopped.");
        }

        private static int Setting(string name, int fallback) =>
            int.TryParse(Environment.GetEnvironmentVariable(name), out int value) ? value : fallback;
    }
}
