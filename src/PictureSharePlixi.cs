using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace dive
{
	/// <summary>
	/// Plixi (formerly TweetPhoto): the picture is the raw request body, the message and the API
	/// key travel in headers, and the user is verified by OAuth Echo.
	/// </summary>
	class PictureSharePlixi : PictureShare
	{
		public PictureSharePlixi()
		{
			this._api_url = "http://api.plixi.com/api/tpapi.svc/upload2";
			this._api_key = "YOUR_PLIXI_API_KEY";
			this._twitter_url = "https://api.twitter.com/1/account/verify_credentials.json";
		}

		public override string Upload(string filename, Dictionary<string, string> parameter,
									  string access_token, string access_token_secret)
		{
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers["TPAPIKEY"] = _api_key;
			headers["TPMSG"] = Uri.EscapeDataString(parameter["status"]);
			headers["X-Verify-Credentials-Authorization"] = EchoAuthorization(access_token, access_token_secret);
			headers["X-Auth-Service-Provider"] = _twitter_url;
			string response = Post(_api_url, headers, File.ReadAllBytes(filename), GetImageContentType(filename));
			Match m = Regex.Match(response, "<MediaUrl>([^<]+)</MediaUrl>");
			if (!m.Success && ErrorMessage == "")
				ErrorMessage = response;
			return m.Success ? m.Groups[1].Value : "";
		}
	}
}
