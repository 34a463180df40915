using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace dive
{
	/// <summary>
	/// Conf.PhotoService is the index of the service in the settings list.
	/// </summary>
	static class PictureShareService
	{
		public const int Twitpic = 0;
		public const int Plixi = 1;
		public const int YFrog = 2;
		public const int Twitter = 3;
	}

	/// <summary>
	/// Uploads pictures to a photo service. The base class stands for no service and uploads
	/// nothing; each service overrides Upload for one file.
	/// </summary>
	class PictureShare
	{
		protected string _api_url;
		protected string _api_key;
		protected string _twitter_url;

		public string ErrorMessage { get; set; }

		public string Status { get; set; }

		public string InReplyToStatusId { get; set; }

		public string GeoLat { get; set; }

		public string GeoLong { get; set; }

		/// <summary>
		/// True only when the service itself posted the tweet.
		/// </summary>
		public bool Tweeted { get; protected set; }

		public string GetImageContentType(string file)
		{
			switch (Path.GetExtension(file).ToLowerInvariant())
			{
				case ".png":
					return "image/png";
				case ".gif":
					return "image/gif";
				case ".bmp":
					return "image/bmp";
				default:
					return "image/jpeg";
			}
		}

		/// <summary>
		/// Uploads one file and returns the picture's URL, or "" when it fails.
		/// </summary>
		public virtual string Upload(string file, Dictionary<string, string> parameter,
									 string access_token, string access_token_secret)
		{
			ErrorMessage = "No photo service";
			return "";
		}

		/// <summary>
		/// The OAuth Echo credentials: the signed GET of _twitter_url as an Authorization header
		/// value.
		/// </summary>
		protected string EchoAuthorization(string access_token, string access_token_secret)
		{
			return OAuthAuthorization("GET", _twitter_url, new Dictionary<string, string>(), access_token, access_token_secret);
		}

		/// <summary>
		/// An OAuth Authorization header value for a request signed with the given parameters.
		/// </summary>
		protected string OAuthAuthorization(string method, string url, Dictionary<string, string> parameters,
											string access_token, string access_token_secret)
		{
			OAuthHelper helper = new OAuthHelper(method, url, parameters);
			helper.AccessToken = access_token;
			helper.AccessTokenSecret = access_token_secret;
			helper.Update();
			List<string> pairs = new List<string>();
			foreach (string key in parameters.Keys)
			{
				if (key.StartsWith("oauth_"))
					pairs.Add(String.Format("{0}=\"{1}\"", key, OAuthHelper.Encode(parameters[key])));
			}
			return "OAuth " + String.Join(",", pairs.ToArray());
		}

		/// <summary>
		/// A multipart/form-data body of the text fields and the file; contentType gets its type
		/// with the boundary.
		/// </summary>
		protected byte[] Multipart(Dictionary<string, string> fields, string fileField, string file, out string contentType)
		{
			string boundary = Guid.NewGuid().ToString();
			contentType = "multipart/form-data; boundary=" + boundary;
			MemoryStream ms = new MemoryStream();
			foreach (KeyValuePair<string, string> field in fields)
			{
				Write(ms, String.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n", boundary, field.Key, field.Value));
			}
			Write(ms, String.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\"\r\nContent-Type: {3}\r\n\r\n",
				boundary, fileField, Path.GetFileName(file), GetImageContentType(file)));
			byte[] data = File.ReadAllBytes(file);
			ms.Write(data, 0, data.Length);
			Write(ms, String.Format("\r\n--{0}--\r\n", boundary));
			return ms.ToArray();
		}

		private static void Write(Stream stream, string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// POSTs the body through the proxy setting and returns the response text, or "" with
		/// ErrorMessage set when the request fails.
		/// </summary>
		protected string Post(string url, Dictionary<string, string> headers, byte[] body, string contentType)
		{
			ErrorMessage = "";
			HttpWebRequest http = (HttpWebRequest)WebRequest.Create(url);
			http.Timeout = 120 * 1000;
			http.Method = "POST";
			http.ContentType = contentType;
			http.ContentLength = body.Length;
			foreach (KeyValuePair<string, string> header in headers)
				http.Headers[header.Key] = header.Value;
			http.Proxy = Conf.ProxyEnabled ? new WebProxy(Conf.ProxyAddress) : new WebProxy();
			try
			{
				using (Stream stream = http.GetRequestStream())
					stream.Write(body, 0, body.Length);
				using (HttpWebResponse response = (HttpWebResponse)http.GetResponse())
				using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
					return sr.ReadToEnd();
			}
			catch (Exception e)
			{
				ErrorMessage = e.Message;
				return "";
			}
		}

		/// <summary>
		/// Uploads each file and maps its path to its URL; a file that fails is left out.
		/// </summary>
		public Dictionary<string, string> Upload(List<string> files, Dictionary<string, string> parameter,
												 string access_token, string access_token_secret)
		{
			Dictionary<string, string> result = new Dictionary<string, string>();
			foreach (string file in files)
			{
				string url = Upload(file, parameter, access_token, access_token_secret);
				if (!string.IsNullOrEmpty(url))
				{
					result[file] = url;
				}
			}
			return result;
		}
	}
}
