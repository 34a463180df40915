// Stand-in part: the picture services (Twitpic, Plixi, yfrog, Twitter's media upload) with
// their picture and thumbnail URLs, the URL shorteners (bit.ly, goo.gl) with their redirects,
// and a plain page for any other address.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace TwitterStandIn;

public partial class Router
{
    private HttpResponse Services(Call call)
    {
        string host = call.Request.Url.Host, path = call.Path;
        Match m;
        switch (host)
        {
            case "api.twitpic.com" when path == "/2/upload.xml":
            case "yfrog.com" when path == "/api/xauth_upload":
            case "api.plixi.com" when path.Equals("/api/tpapi.svc/upload2", StringComparison.OrdinalIgnoreCase):
                return EchoUpload(call);
            case "api.bit.ly" when path == "/v3/shorten":
            {
                string shortUrl = Shorten("http://bit.ly/", call["longUrl"]);
                if (shortUrl == null)
                    return HttpResponse.Text("{\"status_code\": 500, \"status_txt\": \"INVALID_URI\", \"data\": []}");
                return HttpResponse.Text($"{{\"status_code\": 200, \"status_txt\": \"OK\", \"data\": {{\"url\": \"{shortUrl}\", \"long_url\": \"{call["longUrl"]}\"}}}}");
            }
            case "www.googleapis.com" when path == "/urlshortener/v1/url":
            {
                var body = JsonNode.Parse(Encoding.UTF8.GetString(call.Request.Body));
                string shortUrl = Shorten("http://goo.gl/", (string)body?["longUrl"]);
                if (shortUrl == null)
                    return HttpResponse.Text("{\"error\": {\"code\": 400, \"message\": \"Invalid Value\"}}", status: 400);
                return HttpResponse.Text($"{{\"kind\": \"urlshortener#url\", \"id\": \"{shortUrl}\", \"url\": \"{shortUrl}\", \"longUrl\": \"{(string)body["longUrl"]}\"}}");
            }
            case "yfrog.com" when path == "/api/xmlInfo":
                return HttpResponse.Text($"<imginfo><links><image_link>http://yfrog.com/{call["path"]}:iphone</image_link></links></imginfo>", "text/xml");
            case "api.plixi.com" when path.Equals("/api/TPAPI.svc/imagefromurl", StringComparison.OrdinalIgnoreCase):
                return Picture((call["url"] ?? "").Split('/').Last());
        }
        if (_world.ShortUrls.TryGetValue(call.Request.Url.GetLeftPart(UriPartial.Path), out string longUrl))
            return new HttpResponse { Status = 302, Headers = { ["Location"] = longUrl }, Body = Encoding.UTF8.GetBytes("moved") };
        // The picture, its thumbnail and its page all give the stored bytes.
        if ((m = Regex.Match(host + path, @"^(twitpic\.com(/show/\w+)?|plixi\.com/p|yfrog\.com|pic\.twitter\.com|p\.twimg\.com)/(\w+)")).Success
            && _world.Media.ContainsKey(m.Groups[3].Value))
            return Picture(m.Groups[3].Value);
        string url = WebUtility.HtmlEncode(call.Request.Url.ToString());
        // Any address not matched above gets a 200 response with a small HTML page that names it.
        // The real host would instead serve its own content or an error.
        return HttpResponse.Text($"<html><head><title>{url}</title></head><body><p>Stand-in page for {url}</p></body></html>", "text/html");
    }

    private HttpResponse Picture(string id)
    {
        if (!_world.Media.TryGetValue(id, out var media))
            return Error(404, "No such picture");
        return new HttpResponse { ContentType = media.Type, Body = media.Data };
    }

    private string Shorten(string prefix, string longUrl)
    {
        if (longUrl == null || !Uri.IsWellFormedUriString(longUrl, UriKind.Absolute))
            return null;
        string shortUrl = prefix + NewSecret().Substring(0, 6);
        _world.ShortUrls[shortUrl] = longUrl;
        return shortUrl;
    }

    private string Store(string type, byte[] data)
    {
        string id = NewSecret().Substring(0, 8);
        _world.Media[id] = (type, data);
        return id;
    }

    /// <summary>
    /// The user of an OAuth Echo: the credentials header signs a GET of the service provider URL
    /// with the user's access token.
    /// </summary>
    private User Echo(Call call)
    {
        string provider = call.Request.Header("X-Auth-Service-Provider");
        var parameters = OAuth.HeaderParameters(call.Request.Header("X-Verify-Credentials-Authorization"));
        string token = parameters.LastOrDefault(p => p.Key == "oauth_token").Value;
        string signature = parameters.LastOrDefault(p => p.Key == "oauth_signature").Value;
        // A real OAuth Echo service forwards the credentials header to the provider URL and lets
        // that provider accept or reject it. Here the check is made in place, against the stored
        // access tokens, consumer key and consumer secret.
        if (provider == null || token == null || !_world.AccessTokens.TryGetValue(token, out Token access)
            || parameters.LastOrDefault(p => p.Key == "oauth_consumer_key").Value != _world.ConsumerKey
            || OAuth.Signature("GET", new Uri(provider), parameters, _world.ConsumerSecret, access.Secret) != signature)
            return null;
        return access.User;
    }

    private HttpResponse EchoUpload(Call call)
    {
        var user = Echo(call);
        if (user == null)
            return Error(401, "Could not authenticate you (header rejected by twitter).");
        string host = call.Request.Url.Host;
        if (host == "api.plixi.com")
        {
            string plixi = Store(call.Request.Header("Content-Type") ?? "image/jpeg", call.Request.Body);
            return HttpResponse.Text($"<ImageResponse><GpsLatitude>0</GpsLatitude><MediaId>{plixi}</MediaId><MediaUrl>http://plixi.com/p/{plixi}</MediaUrl></ImageResponse>", "text/xml");
        }
        var parts = Multipart(call.Request);
        if (!parts.TryGetValue("media", out var media))
            return Error(400, "No media");
        string id = Store(media.Type, media.Data);
        if (host == "yfrog.com")
            return HttpResponse.Text($"<?xml version=\"1.0\" encoding=\"UTF-8\"?><rsp stat=\"ok\"><mediaid>{id}</mediaid><mediaurl>http://yfrog.com/{id}</mediaurl></rsp>", "text/xml");
        return HttpResponse.Text($"<?xml version=\"1.0\" encoding=\"UTF-8\"?><image><id>{id}</id><text>{WebUtility.HtmlEncode(parts.TryGetValue("message", out var text) ? Encoding.UTF8.GetString(text.Data) : "")}</text><url>http://twitpic.com/{id}</url><user><id>{user.Id}</id><screen_name>{user.ScreenName}</screen_name></user></image>", "text/xml");
    }

    private HttpResponse UpdateWithMedia(Call call, User me)
    {
        var parts = Multipart(call.Request);
        if (!parts.TryGetValue("media[]", out var media))
            return Error(400, "No media");
        string Field(string name) => parts.TryGetValue(name, out var part) ? Encoding.UTF8.GetString(part.Data) : null;
        string id = Store(media.Type, media.Data);
        var ci = System.Globalization.CultureInfo.InvariantCulture;
        double[] geo = double.TryParse(Field("lat"), ci, out double lat) && double.TryParse(Field("long"), ci, out double lon) ? new[] { lat, lon } : null;
        var reply = long.TryParse(Field("in_reply_to_status_id"), out long replyId) ? _world.StatusById(replyId) : null;
        return Json(Json(_world.Post(me, Field("status") ?? "", reply, geo, null, "http://pic.twitter.com/" + id), me));
    }

    /// <summary>
    /// The parts of a multipart/form-data body by name.
    /// </summary>
    private static Dictionary<string, (string Type, byte[] Data)> Multipart(HttpRequest request)
    {
        var result = new Dictionary<string, (string, byte[])>();
        var m = Regex.Match(request.Header("Content-Type") ?? "", "boundary=\"?([^\";]+)");
        if (!m.Success)
            return result;
        byte[] body = request.Body;
        byte[] delimiter = Encoding.ASCII.GetBytes("--" + m.Groups[1].Value);
        int at = IndexOf(body, delimiter, 0);
        while (at >= 0)
        {
            int start = at + delimiter.Length;
            if (start + 2 <= body.Length && body[start] == '-' && body[start + 1] == '-')
                break;
            int headEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
            int next = IndexOf(body, delimiter, start);
            if (headEnd < 0 || next < 0)
                break;
            string head = Encoding.UTF8.GetString(body, start, headEnd - start);
            string name = Regex.Match(head, "name=\"([^\"]*)\"").Groups[1].Value;
            var type = Regex.Match(head, @"Content-Type:\s*(\S+)", RegexOptions.IgnoreCase);
            int dataStart = headEnd + 4, dataEnd = next - 2;
            result[name] = (type.Success ? type.Groups[1].Value : "text/plain", body[dataStart..Math.Max(dataEnd, dataStart)]);
            at = next;
        }
        return result;
    }

    private static int IndexOf(byte[] data, byte[] pattern, int from)
    {
        for (int i = from; i <= data.Length - pattern.Length; i++)
        {
            int j = 0;
            while (j < pattern.Length && data[i + j] == pattern[j])
                j++;
            if (j == pattern.Length)
                return i;
        }
        return -1;
    }
}
