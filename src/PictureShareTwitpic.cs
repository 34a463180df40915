/*
 * Uploads an image with a status message to Twitpic and returns the media URL that the reply
 * reports. Upload first signs a Twitter credential-check request with the user's access token and
 * sends that signature in headers, so Twitpic can confirm the user with Twitter. It then builds
 * the whole multipart body in memory and posts it. The XML reply goes to ReadTwitPicResultXml,
 * which picks out the URL. Errors during the request or parsing set ErrorMessage and are not
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Xml;
using System.Web;
using System.IO;

namespace dive
{
	class PictureShareTwitpic : PictureShare
	{
		public PictureShareTwitpic()
		{
			// These are the Twitpic upload endpoint and the Twitter credential URL whose signed
			// request Twitpic replays to check the user.
			this._api_url = "http://api.twitpic.com/2/upload.xml";
			this._api_key = "YOUR_TWITPIC_API_KEY";
			this._twitter_url = "https://api.twitter.com/1/account/verify_credentials.json";
		}


		/// <summary>
		/// Returns the URL, or "" on failure. The file read and the parameter["status"] lookup sit
		/// outside the try, so a missing file or a missing "status" key throws to the caller
		/// instead of setting ErrorMessage.
		/// </summary>
		public override string Upload(string filename, Dictionary<string, string> parameter,
									  string access_token, string access_token_secret)
		{
			string ret = "";

			Dictionary<string, string> verify = new Dictionary<string, string>();
			OAuthHelper verify_helper = new OAuthHelper("GET", _twitter_url, verify);
			verify_helper.AccessToken = access_token;
			verify_helper.AccessTokenSecret = access_token_secret;
			verify_helper.Update();
			// The signature is URL-encoded before it is placed inside a quoted header value.
			verify_helper.PostParameters["oauth_signature"] =
				HttpUtility.UrlEncode(verify_helper.PostParameters["oauth_signature"]);

			// Reads verify as it stands after Update, puts realm first, and joins quoted
			// key="value" pairs with commas to form the OAuth header value.
			List<string> verify_keyvalue = new List<string>();
			verify_keyvalue.Add(String.Format("realm=\"{0}\"", "http://api.twitter.com/"));
			foreach (string vkey in verify.Keys)
			{
				verify_keyvalue.Add(String.Format("{0}=\"{1}\"", vkey, verify[vkey]));
			}
			string verify_header = String.Join(",", verify_keyvalue.ToArray());


			this.ErrorMessage = "";
			string fname = Path.GetFileName(filename);

			FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
			byte[] fileBuffer = new byte[fs.Length];
			fs.Read(fileBuffer, 0, fileBuffer.Length);
			fs.Close();

			//いんばうんだりばうんだり
			string delimiter = System.Guid.NewGuid().ToString();

			//アップロード先用意
			string url = this._api_url;
			HttpWebRequest http = (HttpWebRequest)WebRequest.Create(url);
			http.Timeout = 120 * 1000;
			http.PreAuthenticate = true;
			http.AllowWriteStreamBuffering = true;
			// A fresh GUID on each call is the multipart boundary, which makes a clash with the
			// file bytes unlikely.
			http.ContentType = String.Format("multipart/form-data; boundary={0}", delimiter);
			http.Method = "POST";
			http.Headers["X-Verify-Credentials-Authorization"] = "OAuth " + verify_header;
			http.Headers["X-Auth-Service-Provider"] = _twitter_url;

			// When the proxy is off, a WebProxy with no address is used, so the request connects
			// directly.
			if (Conf.ProxyEnabled)
				http.Proxy = new WebProxy(Conf.ProxyAddress);
			else
				http.Proxy = new WebProxy();

			//アップロード用のデータを作る
			string start_boundary = String.Format("--{0}",delimiter);
			string end_boundary = String.Format("--{0}--", delimiter);

			byte[] crlf = Encoding.ASCII.GetBytes("\r\n");
			byte[] start_boundary_bytes = Encoding.ASCII.GetBytes(start_boundary + "\r\n");
			byte[] end_boundary_bytes = Encoding.ASCII.GetBytes(end_boundary + "\r\n");

			// Each part is written as a boundary line, its header lines, a blank line, then the
			// value followed by CRLF; the closing boundary ends with "--".
			MemoryStream ms = new MemoryStream();
			
			//key
			byte[] hdr = Encoding.ASCII.GetBytes(String.Format("Content-Disposition: form-data; name=\"{0}\"\r\n", "key"));
			byte[] key = Encoding.ASCII.GetBytes(this._api_key + "\r\n");

			ms.Write(start_boundary_bytes, 0, start_boundary_bytes.Length);
			ms.Write(hdr, 0, hdr.Length);
			ms.Write(crlf, 0, crlf.Length);
			ms.Write(key, 0, key.Length);

			//message
			hdr = Encoding.ASCII.GetBytes(String.Format("Content-Disposition: form-data; name=\"{0}\"\r\n", "message"));
			// Unlike the ASCII headers and key, the status text is encoded as UTF-8, so non-ASCII
			// characters are kept.
			byte[] message = Encoding.UTF8.GetBytes(parameter["status"]+"\r\n");

			ms.Write(start_boundary_bytes, 0, start_boundary_bytes.Length);
			ms.Write(hdr, 0, hdr.Length);
			ms.Write(crlf, 0, crlf.Length);
			ms.Write(message, 0, message.Length);

			//media
			string contenttype = GetImageContentType(filename);
			string disposition = String.Format("Content-Disposition: file; name=\"{0}\"; filename=\"{1}\"", "media", fname);

			byte[] hdr_data = Encoding.ASCII.GetBytes(disposition + "\r\n");
			byte[] hdr_content = Encoding.ASCII.GetBytes(String.Format("Content-Type: {0}\r\n", contenttype));
			ms.Write(start_boundary_bytes, 0, start_boundary_bytes.Length);
			ms.Write(hdr_data, 0, hdr_data.Length);
			ms.Write(hdr_content, 0, hdr_content.Length);
			ms.Write(crlf, 0, crlf.Length);

			// The raw file bytes follow the blank line without any encoding.
			ms.Write(fileBuffer, 0, fileBuffer.Length);
			ms.Write(crlf, 0, crlf.Length);

			//end
			ms.Write(end_boundary_bytes, 0, end_boundary_bytes.Length);
			ms.Flush();
			//出力
			byte[] postData = ms.ToArray();
			// The body is fully built before sending, so its exact length is known in advance.
			http.ContentLength = postData.Length;

			try
			{
				using (Stream stream = http.GetRequestStream())
				{
					stream.Write(postData, 0, postData.Length);
					stream.Close();
					using (HttpWebResponse response = (HttpWebResponse)http.GetResponse())
					{
						using (StreamReader sr = new StreamReader(response.GetResponseStream()))
						{
							string xml = sr.ReadToEnd();
							sr.Close();
							ret = ReadTwitPicResultXml(xml);
						}
						response.Close();
					}
					stream.Close();
				}
			}
			catch (ObjectDisposedException e)
			{
				this.ErrorMessage = e.Message;
			}
			catch (WebException e)
			{
				this.ErrorMessage = e.Message;
			}
			catch (Exception e)
			{
				this.ErrorMessage = e.Message;
			}
			return ret;
		}


		/// <summary>
		/// Walks the reply node by node and returns the text of the last url or mediaurl element it
		/// reads; other known elements are read past. If parsing fails, ErrorMessage becomes
		/// "Failed" and any URL found before the failure is still returned.
		/// </summary>
		private string ReadTwitPicResultXml(string xml)
		{
			bool flgUser = false;
			string ret = "";

			MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(xml));
			XmlTextReader rd = new XmlTextReader(ms);

			try
			{

				while (rd.Read())
				{


					switch (rd.LocalName)
					{
						case "rsp":
							if (rd.NodeType == XmlNodeType.Element)
							{
								string stat = rd.GetAttribute("status");
							}
							break;

						// flgUser is true only between the start and end tags of user, so an id
						// inside user is handled apart from the top-level id.
						case "id":
							//要素[user/id]をスキップするために使用
							if (flgUser)
							{
								rd.ReadString();
								continue;
							}
							rd.ReadString();
							break;

						case "text":
							rd.ReadString();
							break;

						case "url":
						case "mediaurl":
							ret = rd.ReadString();
							break;
							
						case "type":
							rd.ReadString();
							break;

						// LocalName matches both the start and the end tag, so NodeType decides
						// whether the reader is entering or leaving user.
						case "user":
							if (rd.NodeType == XmlNodeType.Element)
								flgUser = true;
							else
								flgUser = false;
							break;


						default:
							break;

					}
				}

			}
			catch
			{
				this.ErrorMessage = "Failed";
			}
			finally
			{
				rd.Close();
			}

			return ret;


		}

	}
}
