/*
 * Asks the bit.ly v3 shorten API for a short form of a URL and pulls the "url" value out of the
 * JSON reply with a regex, turning escaped "\/" back into "/". An empty reply, or one without that
 * field, gives an empty string.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;

namespace dive
{
    internal class ShortenUrlBitLy : ShortenUrl
    {
        public ShortenUrlBitLy()
        {
        }

        public override string GetShortenUrl(string url)
        {
            string result = "";

            Dictionary<string, string> header = new Dictionary<string, string>();

            string login = "YOUR_BITLY_LOGIN";
            string apiKey = "YOUR_BITLY_API_KEY";

            // Encoding and then turning "%25" back into "%" keeps escapes already in the URL:
            // "a%20b" encodes to "a%2520b" and comes back as "a%20b".
            string postUrl = string.Format("http://api.bit.ly/v3/shorten?login={0}&apiKey={1}&longUrl={2}&format=json",
                                                login,
                                                apiKey,
                                                HttpUtility.UrlEncode(url).Replace("%25", "%"));

            string response = Twitter.TwitterAPI("GET", postUrl, header, false);

            if (!string.IsNullOrEmpty(response))
            {
                Match mc = Regex.Match(response, @"""url"": ""([^""]+)""");
                if (mc.Success)
                {
                    result = mc.Groups[1].ToString().Replace(@"\/", @"/");
                }
            }
            return result;
        }
    }
}
