// Stand-in for the web services Frother talks to: an HTTP proxy on 127.0.0.1 that answers for
// api.twitter.com, userstream.twitter.com, search.twitter.com, twitter.com, the picture services,
// the URL shorteners and maps.google.com from seed.json and its own state in memory.
// Usage: TwitterStandIn [--port N] [--seed seed.json] [--state DIR]
//   DIR keeps the CA (ca.crt, ca.pfx) that HTTPS certificates are signed with, and the key
//   (tokens.key) that each user's access token is derived from.
namespace TwitterStandIn;

public static class Program
{
    public static int Main(string[] args)
    {
        int port = 8877;
        string seed = Path.Combine(AppContext.BaseDirectory, "seed.json");
        string state = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".frother-standin");
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--port": port = int.Parse(args[i + 1]); break;
                case "--seed": seed = args[i + 1]; break;
                case "--state": state = args[i + 1]; break;
            }
        }
        var certificates = new Certificates(state);
        var world = World.Load(seed);
        string keyFile = Path.Combine(state, "tokens.key");
        if (!File.Exists(keyFile))
            File.WriteAllText(keyFile, Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32)));
        world.StateKey = File.ReadAllText(keyFile);
        foreach (var user in world.Users)
            world.AccessToken(user, world.StateKey);
        var server = new ProxyServer(port, certificates, new Router(world));
        Console.WriteLine($"TwitterStandIn listening on 127.0.0.1:{port}; CA {certificates.CaFile}");
        server.Run();
        return 0;
    }
}
