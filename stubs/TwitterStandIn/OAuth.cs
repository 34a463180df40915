// Stand-in part: checks OAuth 1.0a HMAC-SHA1 signatures as the API does, over the parameters
// as sent (query, form body and Authorization header).
using System.Security.Cryptography;
using System.Text;

namespace TwitterStandIn;

public static class OAuth
{
    public static string Encode(string value)
    {
        var sb = new StringBuilder();
        foreach (byte b in Encoding.UTF8.GetBytes(value ?? ""))
        {
            char c = (char)b;
            if (char.IsAsciiLetterOrDigit(c) || c == '-' || c == '.' || c == '_' || c == '~')
                sb.Append(c);
            else
                sb.Append('%').Append(b.ToString("X2"));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Parameters of the Authorization header's "OAuth k="v", ..." form.
    /// </summary>
    public static List<KeyValuePair<string, string>> HeaderParameters(string header)
    {
        var result = new List<KeyValuePair<string, string>>();
        if (header == null || !header.StartsWith("OAuth ", StringComparison.OrdinalIgnoreCase))
            return result;
        foreach (string part in header.Substring(6).Split(','))
        {
            int eq = part.IndexOf('=');
            if (eq < 0)
                continue;
            string key = Uri.UnescapeDataString(part.Substring(0, eq).Trim());
            string value = Uri.UnescapeDataString(part.Substring(eq + 1).Trim().Trim('"'));
            if (key != "realm")
                result.Add(new(key, value));
        }
        return result;
    }

    public static string Signature(string method, Uri url, IEnumerable<KeyValuePair<string, string>> parameters, string consumerSecret, string tokenSecret)
    {
        var pairs = parameters.Where(p => p.Key != "oauth_signature")
            .Select(p => Encode(p.Key) + "=" + Encode(p.Value)).ToList();
        pairs.Sort(string.CompareOrdinal);
        string baseUrl = url.GetLeftPart(UriPartial.Path);
        string text = method.ToUpperInvariant() + "&" + Encode(baseUrl) + "&" + Encode(string.Join("&", pairs));
        using var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(Encode(consumerSecret) + "&" + Encode(tokenSecret)));
        return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(text)));
    }
}
