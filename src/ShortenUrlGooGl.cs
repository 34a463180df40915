/*
 * Asks the Google URL shortener service for a short form of a URL and returns it, or an empty
 * string on failure. GetShortenUrl serializes an object holding longUrl, posts it through
 * Twitter.TwitterAPI with the content type and body passed as dictionary entries, and pulls the
 * url field from the reply with a regular expression.
 */
using System;

using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using dive;
using Json;

namespace dive
{
    internal class ShortenUrlGooGl : ShortenUrl
    {
        public ShortenUrlGooGl()
        {
        }

        public override string GetShortenUrl(string url)
        {
            string result = "";


            Dictionary<string, string> dic = new Dictionary<string, string>();

            string ApiKey = "YOUR_GOOGLE_API_KEY";

            // URLの作成
            string reqUrl = string.Format("https://www.googleapis.com/urlshortener/v1/url?key={0}", ApiKey);

            // JSONの作成
            Json.JsonObject rootObject = new Json.JsonObject(Json.JsonObjectType.Object);

            JsonObject longUrl = new JsonObject(JsonObjectType.String);
            longUrl.Value = url;

            rootObject.Children.Add("longUrl", longUrl);


            string jsonText = rootObject.Serialize();

            dic.Add("Content-Type", "application/json");
            dic.Add("Content-Data", jsonText);

            string response = Twitter.TwitterAPI("POST", reqUrl, dic, false);

            if( !string.IsNullOrEmpty(response) )
            {
                Match m = Regex.Match(response, "\"url\": \"([^\"]+)\"");
                if( m.Success )
                {
                    // The reply escapes slashes as \/, and Replace turns a\/b into a/b.
                    result = m.Groups[1].ToString().Replace("\\/", "/");
                }
            }

            return result;
        }

    }
}
