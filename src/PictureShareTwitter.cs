using System;
using System.Collections.Generic;

namespace dive
{
	/// <summary>
	/// Twitter's own media upload: the status is posted with the picture in one signed multipart
	/// call, so a success sets Tweeted.
	/// </summary>
	class PictureShareTwitter : PictureShare
	{
		public PictureShareTwitter()
		{
			this._api_url = "https://upload.twitter.com/1/statuses/update_with_media.json";
		}

		public override string Upload(string filename, Dictionary<string, string> parameter,
									  string access_token, string access_token_secret)
		{
			Dictionary<string, string> headers = new Dictionary<string, string>();
			// A multipart body is not signed: the signature covers the OAuth parameters alone.
			headers["Authorization"] = OAuthAuthorization("POST", _api_url, new Dictionary<string, string>(), access_token, access_token_secret);
			Dictionary<string, string> fields = new Dictionary<string, string>();
			fields["status"] = Status;
			if (!string.IsNullOrEmpty(InReplyToStatusId))
				fields["in_reply_to_status_id"] = InReplyToStatusId;
			if (!string.IsNullOrEmpty(GeoLat) && !string.IsNullOrEmpty(GeoLong))
			{
				fields["lat"] = GeoLat;
				fields["long"] = GeoLong;
			}
			string contentType;
			byte[] body = Multipart(fields, "media[]", filename, out contentType);
			string response = Post(_api_url, headers, body, contentType);
			if (string.IsNullOrEmpty(response))
				return "";
			try
			{
				Json.JsonObject json = Json.Json.Parse(response)[0];
				string url = (string)json["entities"]["media"][0]["url"];
				Tweeted = true;
				return url;
			}
			catch (Exception e)
			{
				ErrorMessage = e.Message;
				return "";
			}
		}
	}
}
