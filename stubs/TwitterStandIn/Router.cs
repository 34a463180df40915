// Stand-in part: answers each request by host and path: the REST API v1 and OAuth of
// api.twitter.com, the user stream, search, profile images, Google Maps' address page, and the
// picture services and URL shorteners (Services.cs).
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace TwitterStandIn;

public class Call
{
    public HttpRequest Request;
    public List<KeyValuePair<string, string>> Parameters = new();
    public string Path;

    public string this[string key] => Parameters.LastOrDefault(p => p.Key == key).Value;

    public long Long(string key, long otherwise) => long.TryParse(this[key], out long v) ? v : otherwise;
}

public partial class Router
{
    private readonly World _world;

    public Router(World world)
    {
        _world = world;
    }

    public HttpResponse Handle(HttpRequest request)
    {
        var call = new Call { Request = request, Path = request.Url.AbsolutePath };
        AddForm(call.Parameters, request.Url.Query.TrimStart('?'));
        string type = request.Header("Content-Type") ?? "";
        if (type.StartsWith("application/x-www-form-urlencoded"))
            AddForm(call.Parameters, Encoding.UTF8.GetString(request.Body));
        call.Parameters.AddRange(OAuth.HeaderParameters(request.Header("Authorization")));
        lock (_world.Lock)
        {
            switch (request.Url.Host)
            {
                case "api.twitter.com":
                case "twitter.com":
                case "upload.twitter.com":
                    return call.Path.StartsWith("/oauth/") ? OAuthFlow(call) : RateLimited(call, Api(call));
                case "userstream.twitter.com":
                    return UserStream(call);
                case "search.twitter.com":
                    return Search(call);
                case "a0.twimg.com":
                    return ProfileImage(call);
                case "maps.google.com":
                    return Address(call);
                default:
                    return Services(call);
            }
        }
    }

    private const int RateLimit = 350;

    /// <summary>
    /// The API calls left to each access token (or Basic credentials), counted down by each call.
    /// </summary>
    private readonly Dictionary<string, int> _remaining = new();

    /// <summary>
    /// Counts the call against its token and tells the limit and what is left in the reply's
    /// X-RateLimit headers.
    /// </summary>
    private HttpResponse RateLimited(Call call, HttpResponse response)
    {
        string key = call["oauth_token"] ?? call.Request.Header("Authorization") ?? "";
        int left = Math.Max(0, _remaining.GetValueOrDefault(key, RateLimit) - 1);
        _remaining[key] = left;
        response.Headers["X-RateLimit-Limit"] = RateLimit.ToString();
        response.Headers["X-RateLimit-Remaining"] = left.ToString();
        return response;
    }

    private static void AddForm(List<KeyValuePair<string, string>> list, string text)
    {
        foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = pair.IndexOf('=');
            string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
            string value = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
            list.Add(new(key, value));
        }
    }

    private static HttpResponse Json(JsonNode node) => HttpResponse.Text(node.ToJsonString());

    private static HttpResponse Error(int status, string message) =>
        HttpResponse.Text(new JsonObject { ["error"] = message }.ToJsonString(), status: status);

    private static string NewSecret() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

    /// <summary>
    /// Whether the OAuth signature verifies with the consumer secret and the given token secret.
    /// </summary>
    private bool Signed(Call call, string tokenSecret)
    {
        string signature = call["oauth_signature"];
        if (signature == null || call["oauth_consumer_key"] != _world.ConsumerKey)
            return false;
        return OAuth.Signature(call.Request.Method, call.Request.Url, call.Parameters, _world.ConsumerSecret, tokenSecret) == signature;
    }

    /// <summary>
    /// The user an API call is made for: Basic credentials, or a valid OAuth signature with an
    /// access token. Null when neither holds.
    /// </summary>
    private User Authenticate(Call call)
    {
        string header = call.Request.Header("Authorization");
        if (header != null && header.StartsWith("Basic "))
        {
            string[] pair = Encoding.ASCII.GetString(Convert.FromBase64String(header.Substring(6))).Split(':', 2);
            var user = _world.UserByName(pair[0]);
            return user != null && pair.Length == 2 && user.Password == pair[1] ? user : null;
        }
        // An Authorization header of no known scheme, an empty one included, is refused.
        if (header != null && !header.StartsWith("OAuth "))
            return null;
        string token = call["oauth_token"];
        if (token == null || !_world.AccessTokens.TryGetValue(token, out Token access))
            return null;
        return Signed(call, access.Secret) ? access.User : null;
    }

    private HttpResponse OAuthFlow(Call call)
    {
        switch (call.Path)
        {
            case "/oauth/request_token":
            {
                if (!Signed(call, ""))
                    return Error(401, "Failed to validate oauth signature and token");
                var token = new Token { Key = NewSecret(), Secret = NewSecret() };
                _world.RequestTokens[token.Key] = token;
                return HttpResponse.Text($"oauth_token={token.Key}&oauth_token_secret={token.Secret}&oauth_callback_confirmed=true", "text/plain");
            }
            case "/oauth/authorize":
            {
                if (!_world.RequestTokens.TryGetValue(call["oauth_token"] ?? "", out Token token))
                    return HttpResponse.Text("<html><body>Invalid request token.</body></html>", "text/html", 401);
                if (call.Request.Method == "GET")
                {
                    token.Authenticity = NewSecret();
                    return HttpResponse.Text("<html><head><script>twttr.form_authenticity_token = '" + token.Authenticity + "';</script></head><body>"
                        + "<form action=\"https://api.twitter.com/oauth/authorize\" method=\"post\">"
                        + "<input name=\"authenticity_token\" value=\"" + token.Authenticity + "\"/><input name=\"oauth_token\" value=\"" + token.Key + "\"/>"
                        + "<input name=\"session[username_or_email]\"/><input name=\"session[password]\" type=\"password\"/>"
                        + "<input type=\"submit\" name=\"allow\" value=\"Allow\"/></form></body></html>", "text/html");
                }
                var user = _world.UserByName(call["session[username_or_email]"] ?? "");
                if (token.Authenticity == null || call["authenticity_token"] != token.Authenticity || user == null || user.Password != call["session[password]"])
                    return HttpResponse.Text("<html><body>Sign in failed: the user name or password is wrong.</body></html>", "text/html");
                token.User = user;
                token.Verifier = RandomNumberGenerator.GetInt32(1000000, 9999999).ToString();
                return HttpResponse.Text("<html><body>You have allowed access. Enter this PIN: <code>" + token.Verifier + "</code></body></html>", "text/html");
            }
            case "/oauth/access_token":
            {
                User user;
                if (call["x_auth_mode"] == "client_auth")
                {
                    if (!Signed(call, ""))
                        return Error(401, "Failed to validate oauth signature and token");
                    user = _world.UserByName(call["x_auth_username"] ?? "");
                    if (user == null || user.Password != call["x_auth_password"])
                        return Error(401, "Invalid user name or password");
                }
                else
                {
                    if (!_world.RequestTokens.TryGetValue(call["oauth_token"] ?? "", out Token request) || !Signed(call, request.Secret))
                        return Error(401, "Failed to validate oauth signature and token");
                    if (request.Verifier == null || request.Verifier != call["oauth_verifier"])
                        return Error(401, "Invalid oauth_verifier");
                    _world.RequestTokens.Remove(request.Key);
                    user = request.User;
                }
                var access = _world.AccessToken(user, _world.StateKey);
                return HttpResponse.Text($"oauth_token={access.Key}&oauth_token_secret={access.Secret}&user_id={user.Id}&screen_name={user.ScreenName}", "text/plain");
            }
        }
        return Error(404, "Not found");
    }

    /// <summary>
    /// Newest first, after since_id, up to max_id, one page of count (or per_page, or rpp).
    /// </summary>
    private static IEnumerable<T> Page<T>(Call call, IEnumerable<T> items, Func<T, long> id)
    {
        long since = call.Long("since_id", 0), max = call.Long("max_id", long.MaxValue);
        int count = (int)call.Long("count", call.Long("per_page", call.Long("rpp", 20)));
        int page = (int)Math.Max(call.Long("page", 1), 1);
        return items.Where(i => id(i) > since && id(i) <= max).OrderByDescending(id).Skip((page - 1) * count).Take(count);
    }

    private HttpResponse Statuses(Call call, User viewer, IEnumerable<Status> statuses) =>
        Json(new JsonArray(Page(call, statuses, s => s.Id).Select(s => (JsonNode)Json(s, viewer)).ToArray()));

    private JsonObject Json(Status status, User viewer) => TwitterStandIn.Json.Status(_world, status, viewer);

    private JsonObject Json(User user, User viewer) => TwitterStandIn.Json.User(_world, user, viewer);

    /// <summary>
    /// A page of users by cursor (-1 is the first page, then the index where the next page starts).
    /// </summary>
    private HttpResponse Cursored(Call call, string name, IList<JsonNode> items)
    {
        long cursor = call.Long("cursor", -1);
        int start = cursor <= 0 ? 0 : (int)cursor;
        int count = (int)call.Long("count", 20);
        long next = start + count < items.Count ? start + count : 0;
        long previous = start > 0 ? Math.Max(start - count, 0) : 0;
        return Json(new JsonObject
        {
            [name] = new JsonArray(items.Skip(start).Take(count).Select(i => i.DeepClone()).ToArray()),
            ["next_cursor"] = next, ["next_cursor_str"] = next.ToString(),
            ["previous_cursor"] = previous, ["previous_cursor_str"] = previous.ToString(),
        });
    }

    private HttpResponse Api(Call call)
    {
        var me = Authenticate(call);
        if (me == null)
            return Error(401, "Could not authenticate you.");
        string path = Regex.Replace(call.Path, @"^/1/", "/");
        path = Regex.Replace(path, @"\.(json|xml)$", "");
        string post = call.Request.Method;
        Match m;
        Status Target(string id) => _world.StatusById(long.Parse(id));

        switch (path)
        {
            case "/help/test":
                return HttpResponse.Text("\"ok\"");
            case "/account/verify_credentials":
                return Json(Json(me, me));
            case "/statuses/home_timeline":
                return Statuses(call, me, _world.Statuses.Where(s => s.User == me || me.Following.Contains(s.User.Id)));
            case "/statuses/mentions":
                return Statuses(call, me, _world.Statuses.Where(s => s.User != me && Regex.IsMatch(s.Text, "@" + me.ScreenName + @"\b", RegexOptions.IgnoreCase)));
            case "/statuses/retweeted_to_me":
                return Statuses(call, me, _world.Statuses.Where(s => s.RetweetOf != null && me.Following.Contains(s.User.Id)));
            case "/statuses/retweeted_by_me":
                return Statuses(call, me, _world.Statuses.Where(s => s.RetweetOf != null && s.User == me));
            case "/statuses/retweets_of_me":
                return Statuses(call, me, _world.Statuses.Where(s => s.User == me && _world.Statuses.Any(r => r.RetweetOf == s)));
            case "/statuses/user_timeline":
                return Statuses(call, me, _world.Statuses.Where(s => s.User == me));
            case "/statuses/update":
            {
                string text = call["status"] ?? "";
                double[] geo = null;
                if (double.TryParse(call["lat"], System.Globalization.CultureInfo.InvariantCulture, out double lat)
                    && double.TryParse(call["long"], System.Globalization.CultureInfo.InvariantCulture, out double lon))
                    geo = new[] { lat, lon };
                var reply = call["in_reply_to_status_id"] != null ? _world.StatusById(call.Long("in_reply_to_status_id", 0)) : null;
                return Json(Json(_world.Post(me, text, reply, geo), me));
            }
            case "/statuses/friends":
            case "/statuses/followers":
            {
                return UsersOf(call, me, me, path.EndsWith("friends"));
            }
            case "/direct_messages":
                return Json(new JsonArray(Page(call, _world.Messages.Where(d => d.Recipient == me), d => d.Id).Select(d => (JsonNode)TwitterStandIn.Json.Message(_world, d, me)).ToArray()));
            case "/direct_messages/sent":
                return Json(new JsonArray(Page(call, _world.Messages.Where(d => d.Sender == me), d => d.Id).Select(d => (JsonNode)TwitterStandIn.Json.Message(_world, d, me)).ToArray()));
            case "/direct_messages/new":
            {
                var to = _world.UserByIdOrName(call["user"] ?? "");
                if (to == null)
                    return Error(403, "There is no such user.");
                var message = new Message { Id = _world.NextId(), Sender = me, Recipient = to, Text = call["text"] ?? "", CreatedAt = DateTime.UtcNow };
                _world.Messages.Add(message);
                return Json(TwitterStandIn.Json.Message(_world, message, me));
            }
            case "/favorites":
                return Statuses(call, me, _world.Statuses.Where(s => me.Favorites.Contains(s.Id)));
            case "/blocks/blocking":
                return Json(new JsonArray(Page(call, _world.Users.Where(u => me.Blocking.Contains(u.Id)), u => u.Id).Select(u => (JsonNode)Json(u, me)).ToArray()));
        }

        if ((m = Regex.Match(path, @"^/statuses/user_timeline/(\w+)$")).Success)
        {
            var user = _world.UserByIdOrName(m.Groups[1].Value);
            return user == null ? Error(404, "Not found") : Statuses(call, me, _world.Statuses.Where(s => s.User == user));
        }
        if ((m = Regex.Match(path, @"^/statuses/show/(\d+)$")).Success)
        {
            var status = Target(m.Groups[1].Value);
            return status == null ? Error(404, "No status found with that ID.") : Json(Json(status, me));
        }
        if ((m = Regex.Match(path, @"^/statuses/destroy/(\d+)$")).Success)
        {
            var status = Target(m.Groups[1].Value);
            if (status == null || status.User != me)
                return Error(403, "You may not delete another user's status.");
            _world.Statuses.Remove(status);
            return Json(Json(status, me));
        }
        if ((m = Regex.Match(path, @"^/statuses/retweet/(\d+)$")).Success)
        {
            var status = Target(m.Groups[1].Value);
            return status == null ? Error(404, "Not found") : Json(Json(_world.Post(me, "", null, null, status.RetweetOf ?? status), me));
        }
        if ((m = Regex.Match(path, @"^/statuses/(friends|followers)/(\w+)$")).Success)
        {
            var user = _world.UserByIdOrName(m.Groups[2].Value);
            return user == null ? Error(404, "Not found") : UsersOf(call, me, user, m.Groups[1].Value == "friends");
        }
        if ((m = Regex.Match(path, @"^/statuses/update_with_media$")).Success)
            return UpdateWithMedia(call, me);
        if ((m = Regex.Match(path, @"^/users/show/(\w+)$")).Success)
        {
            var user = _world.UserByIdOrName(m.Groups[1].Value);
            return user == null ? Error(404, "User not found") : Json(Json(user, me));
        }
        if ((m = Regex.Match(path, @"^/direct_messages/destroy/(\d+)$")).Success)
        {
            var message = _world.Messages.FirstOrDefault(d => d.Id == long.Parse(m.Groups[1].Value) && (d.Sender == me || d.Recipient == me));
            if (message == null)
                return Error(404, "Not found");
            _world.Messages.Remove(message);
            return Json(TwitterStandIn.Json.Message(_world, message, me));
        }
        if ((m = Regex.Match(path, @"^/favorites/(create|destroy)/(\d+)$")).Success)
        {
            var status = Target(m.Groups[2].Value);
            if (status == null)
                return Error(404, "Not found");
            if (m.Groups[1].Value == "create")
                me.Favorites.Add(status.Id);
            else
                me.Favorites.Remove(status.Id);
            return Json(Json(status, me));
        }
        if ((m = Regex.Match(path, @"^/favorites/(\w+)$")).Success)
        {
            var user = _world.UserByIdOrName(m.Groups[1].Value);
            return user == null ? Error(404, "Not found") : Statuses(call, me, _world.Statuses.Where(s => user.Favorites.Contains(s.Id)));
        }
        if ((m = Regex.Match(path, @"^/(friendships|blocks)/(create|destroy)/(\w+)$")).Success)
        {
            var user = _world.UserByIdOrName(m.Groups[3].Value);
            if (user == null)
                return Error(404, "Not found");
            var set = m.Groups[1].Value == "friendships" ? me.Following : me.Blocking;
            if (m.Groups[2].Value == "create")
            {
                set.Add(user.Id);
                if (set == me.Blocking)
                    me.Following.Remove(user.Id);
            }
            else if (!set.Remove(user.Id))
            {
                return Error(403, "You are not " + (set == me.Blocking ? "blocking" : "following") + " this user.");
            }
            return Json(Json(user, me));
        }
        if ((m = Regex.Match(path, @"^/(\w+)/lists(/(memberships|subscriptions))?$")).Success)
        {
            var user = _world.UserByIdOrName(m.Groups[1].Value);
            if (user == null)
                return Error(404, "Not found");
            IEnumerable<TwitterList> lists = m.Groups[3].Value switch
            {
                "memberships" => _world.Lists.Where(l => l.Members.Contains(user) && (call["filter_to_owned_lists"] != "true" || l.Owner == me)),
                "subscriptions" => _world.Lists.Where(l => l.Subscribers.Contains(user)),
                _ => _world.Lists.Where(l => l.Owner == user),
            };
            return Cursored(call, "lists", lists.Select(l => (JsonNode)TwitterStandIn.Json.List(_world, l, me)).ToList());
        }
        if ((m = Regex.Match(path, @"^/(\w+)/lists/([\w-]+)/statuses$")).Success)
        {
            var list = _world.ListOf(_world.UserByIdOrName(m.Groups[1].Value), m.Groups[2].Value);
            return list == null ? Error(404, "Not found") : Statuses(call, me, _world.Statuses.Where(s => list.Members.Contains(s.User)));
        }
        if ((m = Regex.Match(path, @"^/(\w+)/([\w-]+)/members$")).Success && (post == "POST" || post == "DELETE"))
        {
            var list = _world.ListOf(_world.UserByIdOrName(m.Groups[1].Value), m.Groups[2].Value);
            var user = _world.UserByIdOrName(call["id"] ?? "");
            if (list == null || user == null)
                return Error(404, "Not found");
            if (list.Owner != me)
                return Error(403, "You may not change another user's list.");
            if (post == "POST" && !list.Members.Contains(user))
                list.Members.Add(user);
            if (post == "DELETE")
                list.Members.Remove(user);
            return Json(TwitterStandIn.Json.List(_world, list, me));
        }
        return Error(404, "Not found: " + call.Path);
    }

    private HttpResponse UsersOf(Call call, User me, User user, bool friends)
    {
        var users = friends
            ? _world.Users.Where(u => user.Following.Contains(u.Id))
            : _world.Users.Where(u => u.Following.Contains(user.Id));
        return Cursored(call, "users", users.Select(u => (JsonNode)Json(u, me)).ToList());
    }

    private HttpResponse Search(Call call)
    {
        string[] words = (call["q"] ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var found = _world.Statuses.Where(s => s.RetweetOf == null && words.All(w => s.Text.Contains(w, StringComparison.OrdinalIgnoreCase)));
        var page = Page(call, found, s => s.Id).ToList();
        return Json(new JsonObject
        {
            ["results"] = new JsonArray(page.Select(s => (JsonNode)TwitterStandIn.Json.SearchResult(s)).ToArray()),
            ["max_id"] = page.Count > 0 ? page[0].Id : 0,
            ["query"] = call["q"],
        });
    }

    /// <summary>
    /// The user stream: the friends message, then each new status of the user or the users it
    /// follows as one line, with a blank keep-alive line every second.
    /// </summary>
    private HttpResponse UserStream(Call call)
    {
        var me = Authenticate(call);
        if (me == null)
            return Error(401, "Could not authenticate you.");
        var lines = new Queue<string>();
        var entry = (me, lines);
        _world.Streams.Add(entry);
        lines.Enqueue(new JsonObject { ["friends"] = new JsonArray(me.Following.Select(id => (JsonNode)id).ToArray()) }.ToJsonString());
        return new HttpResponse
        {
            Stream = stream =>
            {
                try
                {
                    while (true)
                    {
                        string line = null;
                        lock (lines)
                        {
                            if (lines.Count > 0)
                                line = lines.Dequeue();
                        }
                        byte[] bytes = Encoding.UTF8.GetBytes((line ?? "") + "\r\n");
                        stream.Write(bytes, 0, bytes.Length);
                        stream.Flush();
                        if (line == null)
                            Thread.Sleep(1000);
                    }
                }
                finally
                {
                    lock (_world.Lock)
                        _world.Streams.Remove(entry);
                }
            },
        };
    }

    /// <summary>
    /// A small PNG of one colour per user at the profile image URL.
    /// </summary>
    private HttpResponse ProfileImage(Call call)
    {
        var m = Regex.Match(call.Path, @"^/profile_images/(\d+)/");
        var user = m.Success ? _world.Users.FirstOrDefault(u => u.Id == long.Parse(m.Groups[1].Value)) : null;
        if (user == null)
            return Error(404, "Not found");
        int seed = (int)(user.Id * 2654435761 % 0xffffff);
        return new HttpResponse { ContentType = "image/png", Body = Png.Solid(48, 48, (byte)(seed >> 16), (byte)(seed >> 8), (byte)seed) };
    }

    /// <summary>
    /// Google Maps' mobile page for "lat,long": the nearest place of the seed as the address.
    /// </summary>
    private HttpResponse Address(Call call)
    {
        string[] q = (call["q"] ?? "").Split(',');
        var ci = System.Globalization.CultureInfo.InvariantCulture;
        if (q.Length != 2 || !double.TryParse(q[0], ci, out double lat) || !double.TryParse(q[1], ci, out double lon) || _world.Places.Count == 0)
            return HttpResponse.Text("<html><body>No results.</body></html>", "text/html");
        var place = _world.Places.OrderBy(p => (p.Lat - lat) * (p.Lat - lat) + (p.Long - lon) * (p.Long - lon)).First();
        return HttpResponse.Text($"<html><body><div class=\"l\"><span>{WebUtility.HtmlEncode(place.Address)}</span></div></body></html>", "text/html");
    }
}
