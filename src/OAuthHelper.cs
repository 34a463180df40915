using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace dive
{
    /// <summary>
    /// Signs a request with OAuth 1.0a HMAC-SHA1. Update() puts the oauth_* parameters and the
    /// signature into the caller's own parameter dictionary.
    /// </summary>
    internal class OAuthHelper
    {
        private static string _consumerKey = "";
        private static string _consumerSecret = "";
        private static string _accessToken = "";
        private static string _accessTokenSecret = "";
        private static Random _random = new Random();

        public static void SetConsumerKey(string key)
        {
            _consumerKey = key;
        }

        public static void SetConsumerSecret(string secret)
        {
            _consumerSecret = secret;
        }

        public static void SetAccessToken(string token)
        {
            _accessToken = token;
        }

        public static void SetAccessTokenSecret(string secret)
        {
            _accessTokenSecret = secret;
        }

        public OAuthHelper(string method, string url, Dictionary<string, string> parameters)
        {
            Method = method;
            Url = url;
            PostParameters = parameters;
            AccessToken = _accessToken;
            AccessTokenSecret = _accessTokenSecret;
            ConsumerSecret = _consumerSecret;
        }

        public string Method { get; private set; }

        public string Url { get; private set; }

        public Dictionary<string, string> PostParameters { get; private set; }

        public string AccessToken { get; set; }

        public string AccessTokenSecret { get; set; }

        public string ConsumerSecret { get; set; }

        /// <summary>
        /// Adds the oauth_* parameters, replacing those already there, and then the signature over
        /// the method, the URL and every parameter.
        /// </summary>
        public void Update()
        {
            PostParameters.Remove("oauth_signature");
            PostParameters["oauth_consumer_key"] = _consumerKey;
            PostParameters["oauth_nonce"] = _random.Next(0x10000000, int.MaxValue).ToString("x") + _random.Next().ToString("x");
            PostParameters["oauth_timestamp"] = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
            PostParameters["oauth_signature_method"] = "HMAC-SHA1";
            PostParameters["oauth_version"] = "1.0";
            if (!string.IsNullOrEmpty(AccessToken))
            {
                PostParameters["oauth_token"] = AccessToken;
            }
            PostParameters["oauth_signature"] = Signature(Method, Url, PostParameters, ConsumerSecret, AccessTokenSecret);
        }

        /// <summary>
        /// The base64 HMAC-SHA1 signature of RFC 5849: a query in the URL is signed with the
        /// parameters, and oauth_signature itself is left out.
        /// </summary>
        public static string Signature(string method, string url, Dictionary<string, string> parameters, string consumerSecret, string tokenSecret)
        {
            List<string> pairs = new List<string>();
            Uri uri = new Uri(url);
            if (uri.Query.Length > 1)
            {
                foreach (string pair in uri.Query.Substring(1).Split('&'))
                {
                    string[] kv = pair.Split(new char[] { '=' }, 2);
                    pairs.Add(Encode(Uri.UnescapeDataString(kv[0])) + "=" + Encode(kv.Length > 1 ? Uri.UnescapeDataString(kv[1].Replace('+', ' ')) : ""));
                }
            }
            foreach (KeyValuePair<string, string> pair in parameters)
            {
                if (pair.Key != "oauth_signature")
                {
                    pairs.Add(Encode(pair.Key) + "=" + Encode(pair.Value));
                }
            }
            pairs.Sort(string.CompareOrdinal);

            string baseUrl = string.Format("{0}://{1}{2}{3}", uri.Scheme, uri.Host, uri.IsDefaultPort ? "" : ":" + uri.Port, uri.AbsolutePath);
            string text = string.Format("{0}&{1}&{2}", method.ToUpperInvariant(), Encode(baseUrl), Encode(string.Join("&", pairs.ToArray())));
            string key = Encode(consumerSecret) + "&" + Encode(tokenSecret);

            HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(key));
            return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>
        /// Percent-encoding of RFC 5849: all but the unreserved characters, as UTF-8 with upper-case hex.
        /// </summary>
        public static string Encode(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value ?? ""))
            {
                if ((b >= 'A' && b <= 'Z') || (b >= 'a' && b <= 'z') || (b >= '0' && b <= '9') || b == '-' || b == '.' || b == '_' || b == '~')
                    sb.Append((char)b);
                else
                    sb.AppendFormat("%{0:X2}", b);
            }
            return sb.ToString();
        }
    }
}
