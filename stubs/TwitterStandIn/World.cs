// Stand-in part: the users, statuses, lists, messages and tokens of the web services stand-in,
// read from seed.json and kept in memory.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace TwitterStandIn;

public class User
{
    public long Id;
    public string ScreenName, Name, Password, Location = "", Description = "", Url = "", TimeZone = "Tokyo";
    /// <summary>
    /// Every user gets the Tokyo zone with an offset of 32400 seconds (nine hours) and the same
    /// creation time, since Load reads neither from the seed; the real service reports each
    /// account's own zone setting and sign-up time.
    /// </summary>
    public int UtcOffset = 32400;
    public bool Protected;
    public DateTime CreatedAt = new DateTime(2010, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    public HashSet<long> Following = new(), Blocking = new(), Favorites = new();
}

public class Status
{
    public long Id;
    public User User;
    public string Text = "", Source = "web";
    public DateTime CreatedAt;
    public Status InReplyTo, RetweetOf;
    public double[] Geo;
    public string MediaUrl;
}

public class Message
{
    public long Id;
    public User Sender, Recipient;
    public string Text;
    public DateTime CreatedAt;
}

public class TwitterList
{
    public long Id;
    public User Owner;
    public string Slug, Name, Description = "", Mode = "public";
    public List<User> Members = new(), Subscribers = new();
}

public class Token
{
    public string Key, Secret, Verifier, Authenticity;
    public User User;
}

public class World
{
    public readonly object Lock = new();
    public string ConsumerKey, ConsumerSecret;
    public List<User> Users = new();
    public List<Status> Statuses = new();
    public List<Message> Messages = new();
    public List<TwitterList> Lists = new();
    public List<(double Lat, double Long, string Address)> Places = new();
    public Dictionary<string, Token> RequestTokens = new(), AccessTokens = new();
    /// <summary>
    /// Each open user stream: its user and the lines waiting to be written to it.
    /// </summary>
    public List<(User User, Queue<string> Lines)> Streams = new();
    public Dictionary<string, (string Type, byte[] Data)> Media = new();
    public Dictionary<string, string> ShortUrls = new();
    private long _nextId = 1000000;

    public long NextId() => Interlocked.Increment(ref _nextId);

    /// <summary>
    /// Each user's access token, derived from the key of the state folder so that a token stays
    /// valid when the stand-in starts again.
    /// </summary>
    public Token AccessToken(User user, string stateKey)
    {
        string Derive(string what) => Convert.ToHexString(System.Security.Cryptography.HMACSHA256.HashData(
            System.Text.Encoding.UTF8.GetBytes(stateKey), System.Text.Encoding.UTF8.GetBytes(what + user.Id))).ToLowerInvariant().Substring(0, 32);
        var token = new Token { Key = user.Id + "-" + Derive("token"), Secret = Derive("secret"), User = user };
        AccessTokens[token.Key] = token;
        return token;
    }

    public string StateKey;

    public static World Load(string file)
    {
        var seed = JsonNode.Parse(File.ReadAllText(file));
        var world = new World
        {
            ConsumerKey = (string)seed["consumer_key"],
            ConsumerSecret = (string)seed["consumer_secret"],
        };
        foreach (var u in seed["users"].AsArray())
        {
            world.Users.Add(new User
            {
                Id = (long)u["id"],
                ScreenName = (string)u["screen_name"],
                Name = (string)u["name"],
                Password = (string)u["password"],
                Location = (string)u["location"] ?? "",
                Description = (string)u["description"] ?? "",
                Url = (string)u["url"] ?? "",
                Protected = (bool?)u["protected"] ?? false,
            });
        }
        foreach (var f in seed["follows"].AsArray())
            world.UserByName((string)f[0]).Following.Add(world.UserByName((string)f[1]).Id);
        foreach (var b in seed["blocks"].AsArray())
            world.UserByName((string)b[0]).Blocking.Add(world.UserByName((string)b[1]).Id);
        foreach (var s in seed["statuses"].AsArray())
        {
            var status = new Status
            {
                Id = (long)s["id"],
                User = world.UserByName((string)s["user"]),
                Text = (string)s["text"] ?? "",
                CreatedAt = DateTime.Parse((string)s["created_at"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal),
                InReplyTo = s["in_reply_to"] == null ? null : world.StatusById((long)s["in_reply_to"]),
                RetweetOf = s["retweet_of"] == null ? null : world.StatusById((long)s["retweet_of"]),
            };
            if (s["geo"] != null)
                status.Geo = new[] { (double)s["geo"][0], (double)s["geo"][1] };
            world.Statuses.Add(status);
        }
        foreach (var m in seed["direct_messages"].AsArray())
        {
            world.Messages.Add(new Message
            {
                Id = (long)m["id"],
                Sender = world.UserByName((string)m["from"]),
                Recipient = world.UserByName((string)m["to"]),
                Text = (string)m["text"],
                CreatedAt = DateTime.Parse((string)m["created_at"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal),
            });
        }
        foreach (var f in seed["favorites"].AsArray())
            world.UserByName((string)f[0]).Favorites.Add((long)f[1]);
        foreach (var l in seed["lists"].AsArray())
        {
            var list = new TwitterList
            {
                Id = (long)l["id"],
                Owner = world.UserByName((string)l["owner"]),
                Slug = (string)l["slug"],
                Name = (string)l["name"],
                Description = (string)l["description"] ?? "",
                Mode = (string)l["mode"] ?? "public",
            };
            foreach (var n in l["members"].AsArray())
                list.Members.Add(world.UserByName((string)n));
            foreach (var n in l["subscribers"].AsArray())
                list.Subscribers.Add(world.UserByName((string)n));
            world.Lists.Add(list);
        }
        foreach (var p in seed["places"].AsArray())
            world.Places.Add(((double)p["lat"], (double)p["long"], (string)p["address"]));
        return world;
    }

    public User UserByName(string name) =>
        Users.FirstOrDefault(u => string.Equals(u.ScreenName, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// A user by numeric id or by screen name.
    /// </summary>
    public User UserByIdOrName(string key) =>
        long.TryParse(key, out long id) ? Users.FirstOrDefault(u => u.Id == id) ?? UserByName(key) : UserByName(key);

    public Status StatusById(long id) => Statuses.FirstOrDefault(s => s.Id == id);

    public TwitterList ListOf(User owner, string slugOrId) =>
        Lists.FirstOrDefault(l => l.Owner == owner && (l.Slug == slugOrId || l.Id.ToString() == slugOrId));

    /// <summary>
    /// Posts a status and hands it to the user streams of its author and followers.
    /// </summary>
    public Status Post(User user, string text, Status inReplyTo, double[] geo, Status retweetOf = null, string mediaUrl = null)
    {
        var status = new Status { Id = NextId(), User = user, Text = text, CreatedAt = DateTime.UtcNow, InReplyTo = inReplyTo, Geo = geo, RetweetOf = retweetOf, MediaUrl = mediaUrl };
        if (mediaUrl != null)
            status.Text = text + " " + mediaUrl;
        Statuses.Add(status);
        foreach (var stream in Streams)
        {
            if (stream.User == user || stream.User.Following.Contains(user.Id))
            {
                lock (stream.Lines)
                    stream.Lines.Enqueue(Json.Status(this, status, stream.User).ToJsonString());
            }
        }
        return status;
    }

    public static readonly Regex UrlPattern = new(@"https?://[^\s]+"), MentionPattern = new(@"@(\w+)"), TagPattern = new(@"#(\w+)");
}
