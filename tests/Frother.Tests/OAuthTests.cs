/*
 * ServerSignature recomputes an OAuth 1.0 HMAC-SHA1 signature from a parameter set, and the tests
 * compare it with what OAuthHelper.Update writes. Each test builds a helper over a dictionary,
 * runs Update, and reads the oauth_ values back from that same dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using dive;
using Xunit;

namespace Frother.Tests
{
    public class OAuthTests
    {
        /// <summary>
        /// The signature as a server computes it from the parameters it received.
        /// </summary>
        internal static string ServerSignature(string method, string url, IDictionary<string, string> parameters, string consumerSecret, string tokenSecret)
        {
            // The Replace calls make sure !, *, ', ( and ) always come out percent-encoded,
            // whatever EscapeDataString did with them.
            Func<string, string> encode = s => Uri.EscapeDataString(s).Replace("!", "%21").Replace("*", "%2A").Replace("'", "%27").Replace("(", "%28").Replace(")", "%29");
            // oauth_signature is left out, and the encoded pairs are sorted ordinally. For
            // example, "count=5" sorts before "oauth_..." pairs, which sort before "since_id=7".
            string pairs = string.Join("&", parameters.Where(p => p.Key != "oauth_signature")
                .Select(p => encode(p.Key) + "=" + encode(p.Value)).OrderBy(s => s, StringComparer.Ordinal));
            string text = method + "&" + encode(url) + "&" + encode(pairs);
            using (HMAC hmac = HMAC.Create("HMACSHA1"))
            {
                // The key is the encoded consumer secret and the encoded token secret joined by &.
                // An empty token secret leaves the key ending in &.
                hmac.Key = Encoding.UTF8.GetBytes(encode(consumerSecret) + "&" + encode(tokenSecret));
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }

        [Fact]
        public void UpdateSignsEveryParameterAsTheServerChecksIt()
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            // The status contains spaces, +, !, *, (, ), ~ and é, so every encoding case reaches
            // the signature.
            param.Add("status", "Hello Ladies + Gentlemen, a signed OAuth request! caf\u00e9 ~*()");
            // An existing nonce must be replaced by a fresh one when Update runs.
            param.Add("oauth_nonce", "stale");
            OAuthHelper oauth = new OAuthHelper("POST", "https://api.twitter.com/1/statuses/update.json", param);
            oauth.AccessToken = "token";
            oauth.AccessTokenSecret = "token secret";
            // The & inside the consumer secret must be encoded, so it is not mistaken for the
            // separator in the key.
            oauth.ConsumerSecret = "consumer&secret";
            oauth.Update();

            // Update writes into the dictionary it was given, not into a separate one.
            Assert.Same(param, oauth.PostParameters);
            Assert.NotEqual("stale", param["oauth_nonce"]);
            Assert.Equal("token", param["oauth_token"]);
            Assert.Equal("HMAC-SHA1", param["oauth_signature_method"]);
            Assert.Equal("1.0", param["oauth_version"]);
            // The timestamp must be in Unix seconds and within a minute of the current UTC time.
            Assert.True(Math.Abs(long.Parse(param["oauth_timestamp"]) - (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds) < 60);
            Assert.Equal(ServerSignature("POST", "https://api.twitter.com/1/statuses/update.json", param, "consumer&secret", "token secret"), param["oauth_signature"]);
            // A different token secret must give a different signature, which shows the token
            // secret is part of the key.
            Assert.NotEqual(ServerSignature("POST", "https://api.twitter.com/1/statuses/update.json", param, "consumer&secret", "other"), param["oauth_signature"]);
        }

        [Fact]
        public void WithoutAnAccessTokenNoTokenIsSent()
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            OAuthHelper oauth = new OAuthHelper("GET", "https://api.twitter.com/oauth/request_token", param);
            oauth.AccessToken = "";
            oauth.AccessTokenSecret = "";
            oauth.Update();
            // An empty access token means no oauth_token parameter is sent at all.
            Assert.False(param.ContainsKey("oauth_token"));
            Assert.Equal(ServerSignature("GET", "https://api.twitter.com/oauth/request_token", param, oauth.ConsumerSecret, ""), param["oauth_signature"]);
        }

        [Fact]
        public void QueryOfTheUrlIsSignedWithTheParameters()
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("count", "5");
            // The host is in upper case, the URL carries the default port and it has a query. The
            // expected base URL is in lower case, with no :443 and no query, and since_id and q
            // join the signed parameters, with + read as a space.
            OAuthHelper oauth = new OAuthHelper("GET", "https://API.twitter.com:443/1/x.json?since_id=7&q=a+b", param);
            oauth.AccessToken = "t";
            oauth.AccessTokenSecret = "s";
            oauth.Update();
            Dictionary<string, string> all = new Dictionary<string, string>(param);
            all.Add("since_id", "7");
            all.Add("q", "a b");
            Assert.Equal(ServerSignature("GET", "https://api.twitter.com/1/x.json", all, oauth.ConsumerSecret, "s"), param["oauth_signature"]);
        }
    }
}
