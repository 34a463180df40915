using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace dive
{
	/// <summary>
	/// yfrog: a multipart upload of the picture and message, with the user verified by OAuth Echo.
	/// </summary>
	class PictureShareYFrog : PictureShare
	{
		public PictureShareYFrog()
		{
			this._api_url = "http://yfrog.com/api/xauth_upload";
			this._api_key = "YOUR_YFROG_API_KEY";
			this._twitter_url = "https://api.twitter.com/1/account/verify_credentials.xml";
		}

		public override string Upload(string filename, Dictionary<string, string> parameter,
									  string access_token, string access_token_secret)
		{
			Dictionary<string, string> headers = new Dictionary<string, string>();
			headers["X-Verify-Credentials-Authorization"] = EchoAuthorization(access_token, access_token_secret);
			headers["X-Auth-Service-Provider"] = _twitter_url;
			Dictionary<string, string> fields = new Dictionary<string, string>();
			fields["message"] = parameter["status"];
			fields["key"] = _api_key;
			string contentType;
			byte[] body = Multipart(fields, "media", filename, out contentType);
			string response = Post(_api_url, headers, body, contentType);
			Match m = Regex.Match(response, "<mediaurl>([^<]+)</mediaurl>");
			if (!m.Success && ErrorMessage == "")
				ErrorMessage = response;
			return m.Success ? m.Groups[1].Value : "";
		}
	}
}
