/*
 * Wraps the version-1 Twitter REST and search endpoints behind static methods that share one set
 * of process-wide state: credentials, the user and status caches, paging cursors, rate-limit
 * counters and the last error text. Synchronous calls go through TwitterAPI, which builds the URL
 * or form body, retries failed requests and returns the response text or null. Asynchronous calls
 * are only prepared here: each make_async_* method collects parameters, signs them with
 * OAuthHelper and hands back an AsyncWebRequest. The JSON parsers turn responses and cached files
 * into TwitterStatus, TwitterUser, TwitterList and SearchResult values, merging users and statuses
 * into the shared dictionaries. Icon download, relative-time text and a network check are helpers
 * for the display side.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Globalization;
using System.Drawing;
using System.Web;
using System.IO;
using System.Text.RegularExpressions;
using Json;
using System.Net.Security;

namespace dive
{
    /// <summary>
    /// All members are static, so every caller shares the caches, cursors, rate-limit values and
    /// the single error message; a call on one thread can overwrite the error text that another
    /// thread is about to read.
    /// </summary>
    internal class Twitter
    {
        /// <summary>
        /// Shared user cache keyed by numeric id; the one-argument JsonParseStatus and
        /// JsonParseStatuses overloads and JsonParseUserAddList(json) add to it.
        /// </summary>
        public static Dictionary<long, TwitterUser> Users;
        /// <summary>
        /// Shared status cache keyed by status id; the static constructor creates it empty.
        /// </summary>
        public static Dictionary<long, TwitterStatus> Statuses;
        /// <summary>
        /// Paging cursors from the last cursored response. make_async_friends and
        /// make_async_followers reset both to "0", and JsonParseLists resets them to "" before
        /// reading new values.
        /// </summary>
        static public string previous_cursor { get; private set; }
        static public string next_cursor { get; private set; }
        /// <summary>
        /// Taken from the X-RateLimit-Limit and X-RateLimit-Remaining headers of each successful
        /// TwitterAPI response; they keep their old values when a header is missing or cannot be
        /// parsed.
        /// </summary>
        static public int RateLimitLimit { get; set; }
        static public int RateLimitRemaining { get; set; }

        /// <summary>
        /// When true, JsonParseStatuses replaces statuses already in the target dictionary; when
        /// false, the first stored copy is kept. The static constructor starts it at false.
        /// </summary>
        static bool _updateflag;
        /// <summary>
        /// Last error text, reset at the start of each TwitterAPI call. Several failing paths add
        /// to it with a trailing newline, so one call can leave several lines.
        /// </summary>
        static string _error_message;
        /// <summary>
        /// Shared off-screen bitmap exposed as WorkBitmap; it is created once and never replaced.
        /// </summary>
        static Bitmap _work;

        /// <summary>
        /// Font for information text and its measured size. SetInformationFont updates both
        /// together so InformationFontSize always matches InformationFontStyle.
        /// </summary>
        static Font _infoFontStyle;
        static SizeF _sizeFontInfo;
        /// <summary>
        /// The first pair holds the temporary request token from the authorization exchange; the
        /// second holds the access token that results.
        /// </summary>
        static string _oauth_token;
        static string _oauth_token_secret;
        static string _oauth_access_token;
        static string _oauth_access_token_secret;

        static Random random = new Random();

        /// <summary>
        /// Cancel flag for TwitterAPI, checked before the request, before the response and between
        /// body chunks. Whichever check sees it resets it to false, so one abort cancels one
        /// request. It is volatile so a write from another thread is seen by the loop.
        /// </summary>
        public static volatile bool AbortThread = false;

        /// <summary>
        /// Outcome of the last LoadScreenImage call: 0 for no error or an HTTP 403, 1 for any other
        /// web failure, 2 for any other exception.
        /// </summary>
        static int _iconDownLoadError;

        /// <summary>
        /// Callback that DownloadUsersImages runs after each user's icon is handled, so the form
        /// can redraw.
        /// </summary>
        public delegate void FormUpdateCall();

        /// <summary>
        /// constructer
        /// </summary>
        static Twitter()
        {
            // The static constructor runs before first use of any member, so the caches, tokens
            // and font are ready for the first call.
            _infoFontStyle = new Font("tahoma", 7f, FontStyle.Regular);
            _oauth_token = "";
            _oauth_token_secret = "";
            _oauth_access_token = "";
            _oauth_access_token_secret = "";
            Users = new Dictionary<long, TwitterUser>();
            Statuses = new Dictionary<long, TwitterStatus>();
            _updateflag = false;
            // Fixed 1024x2048 work surface in 16-bit RGB565 format, which stores two bytes per
            // pixel.
            _work = new Bitmap(1024, 2048, System.Drawing.Imaging.PixelFormat.Format16bppRgb565);
            // Measures a short sample string so callers can use its height as the line height of
            // information text.
            _sizeFontInfo = GraphicExtentions.MeasureString("test", _infoFontStyle);
        }

        /// <summary>
        /// Request-token pair; GetAccessToken and XAuthGetAccessToken clear it, and GetAccessToken
        /// fills it from the request_token response.
        /// </summary>
        public static string oauth_token { get => _oauth_token; set => _oauth_token = value; }

        public static string oauth_token_secret { get => _oauth_token_secret; set => _oauth_token_secret = value; }

        /// <summary>
        /// Access-token pair; both login methods write these through the backing fields once the
        /// token exchange succeeds.
        /// </summary>
        public static string oauth_access_token { get => _oauth_access_token; set => _oauth_access_token = value; }

        public static string oauth_access_token_secret { get => _oauth_access_token_secret; set => _oauth_access_token_secret = value; }

        /// <summary>
        /// Completes the PIN-based OAuth login without a browser. It gets a request token, loads
        /// the authorize page, reads the form's authenticity token from the HTML, posts the user's
        /// credentials, reads the PIN from the result page and exchanges it for an access token.
        /// Returns "OK" on success and "" at the first step that fails; the access pair is stored
        /// in the static fields.
        /// </summary>
        public static string GetAccessToken(string userid, string passwd)
        {
            string res;
            string method;
            string url;
            Dictionary<string, string> param;

            // Cleared first so that a failure at any later step cannot leave a token from an
            // earlier login.
            oauth_token = "";
            oauth_token_secret = "";

            method = "GET";
            url = "https://api.twitter.com/oauth/request_token";
            param = new Dictionary<string, string>();

            // Both access tokens are set to empty before Update, so the request_token call is
            // signed with the consumer credentials alone.
            OAuthHelper oauth = new OAuthHelper(method, url, param);

            oauth.AccessToken = "";
            oauth.AccessTokenSecret = "";
            oauth.Update();

            // Sent without account authorization; only the signed OAuth parameters identify the
            // application.
            res = TwitterAPI(method, url, oauth.PostParameters, false);
            if (string.IsNullOrEmpty(res))
            {
                return "";
            }

            string confirmed = "";
            // The reply is form-encoded text. Each '&'-separated pair must contain '=', and values
            // are stored as sent, without URL decoding.
            string[] pairs = res.Split(new char[] { '&' });
            foreach (string pair in pairs)
            {
                string[] kv = pair.Split(new char[] { '=' });
                switch (kv[0])
                {
                    case "oauth_token":
                        oauth_token = kv[1];
                        break;
                    case "oauth_token_secret":
                        oauth_token_secret = kv[1];
                        break;
                    case "oauth_callback_confirmed":
                        confirmed = kv[1];
                        break;
                }
            }

            // Login stops unless the reply contains oauth_callback_confirmed=true.
            if (confirmed != "true")
            {
                return "";
            }


            url = "https://api.twitter.com/oauth/authorize";

            param = new Dictionary<string, string>();
            param.Add("oauth_token", oauth_token);
            // Fetches the authorize page as HTML; only its embedded authenticity token is used
            // below.
            res = TwitterAPI("GET", url, param, false);
            if (string.IsNullOrEmpty(res))
            {
                return "";
            }

            // The token is a run of lowercase hex digits inside a script assignment on the page;
            // when the pattern does not match, login fails with "".
            Match m = Regex.Match(res, "twttr.form_authenticity_token = '(?<value>[0-9a-f]+)'");
            if (!m.Success)
            {
                return "";
            }
            string authenticity_token = m.Groups["value"].Value;

            // Posts the same form a browser would submit: the authenticity token, the request
            // token, the user's name or e-mail and password, plus both allow fields.
            param = new Dictionary<string, string>();
            param.Add("authenticity_token", authenticity_token);
            param.Add("oauth_token", oauth_token);
            param.Add("session[username_or_email]", userid);
            param.Add("session[password]", passwd);
            param.Add("allow", "Allow");
            param.Add("submit", "Allow");
            res = TwitterAPI("POST", url, param, false);
            if (string.IsNullOrEmpty(res))
            {
                return "";
            }

            // The PIN is read from either of two layouts: a div with id oauth_pin whose digits sit
            // on their own line, or a code element holding only digits. Both alternatives fill the
            // named group pin.
            m = Regex.Match(res, "(<div id=\"oauth_pin\">\\n\\s*(?<pin>\\d+)\\n</div>|<code>(?<pin>\\d+)</code>)");
            if (!m.Success)
            {
                return "";
            }
            string pin = m.Groups["pin"].Value;

            // Final exchange. The method variable still holds "GET", so this request is sent as
            // GET.
            url = "https://api.twitter.com/oauth/access_token";

            // The dictionary is reused for the exchange, so it is emptied of the credential and
            // form fields first.
            param.Clear();

            oauth = new OAuthHelper(method, url, param);
            param.Add("oauth_verifier", pin);
            param.Add("oauth_token", oauth_token);
            // Signed with the request token and its secret.
            oauth.AccessToken = oauth_token;
            oauth.AccessTokenSecret = oauth_token_secret;

            oauth.Update();

            // A non-empty reply carries the access token pair plus user_id and screen_name.
            res = TwitterAPI(method, url, oauth.PostParameters, false);
            if (string.IsNullOrEmpty(res))
            {
                return "";
            }

            string screen_name = "";
            pairs = res.Split(new char[] { '&' });
            foreach (string pair in pairs)
            {
                string[] kv = pair.Split(new char[] { '=' });
                switch (kv[0])
                {
                    case "oauth_token":
                        // Written to the backing fields directly; the setters would do the same.
                        _oauth_access_token = kv[1];
                        break;
                    case "oauth_token_secret":
                        _oauth_access_token_secret = kv[1];
                        break;
                    case "user_id":
                        break;
                    case "screen_name":
                        screen_name = kv[1];
                        break;
                }
            }

            // A reply without screen_name counts as failure even if tokens were parsed, but tokens
            // already written stay in the fields.
            if (string.IsNullOrEmpty(screen_name))
            {
                return "";
            }

            return "OK";
        }

        /// <summary>
        /// OAuthのXAuthを使ってワンステップでアクセストークンを取得する
        /// </summary>
        /// <param name="userid">ユーザID</param>
        /// <param name="passwd">パスワード</param>
        /// <returns>成功=OK / 失敗=空文字列</returns>
        public static string XAuthGetAccessToken(string userid, string passwd)
        {
            // Gets an access token in a single request using the xAuth parameters. Returns "OK"
            // when the reply names a screen_name and "" otherwise, with the same reply parsing as
            // GetAccessToken.
            oauth_token = "";
            oauth_token_secret = "";

            string res;
            string method = "POST";
            string url = "https://api.twitter.com/oauth/access_token";
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("x_auth_username", userid);
            param.Add("x_auth_password", passwd);
            param.Add("x_auth_mode", "client_auth");

            // The helper is created from the three x_auth_* entries; the consumer secret is added
            // to the same dictionary afterwards and is therefore sent in the body.
            OAuthHelper oauth = new OAuthHelper(method, url, param);
            param.Add("oauth_consumer_secret", oauth.ConsumerSecret);
            oauth.AccessToken = "";
            oauth.AccessTokenSecret = "";
            oauth.Update();

            // The raw parameter dictionary is posted, not the helper's PostParameters, and without
            // account authorization.
            res = TwitterAPI(method, url, param, false);
            if (string.IsNullOrEmpty(res))
            {
                return "";
            }

            string screen_name = "";
            string[] pairs = res.Split(new char[] { '&' });
            foreach (string pair in pairs)
            {
                string[] kv = pair.Split(new char[] { '=' });
                switch (kv[0])
                {
                    case "oauth_token":
                        _oauth_access_token = kv[1];
                        break;
                    case "oauth_token_secret":
                        _oauth_access_token_secret = kv[1];
                        break;
                    case "user_id":
                        break;
                    case "screen_name":
                        screen_name = kv[1];
                        break;
                }
            }

            // Success requires screen_name in the reply; any tokens already parsed remain stored
            // either way.
            if (string.IsNullOrEmpty(screen_name))
            {
                return "";
            }

            return "OK";
        }

        /// <summary>
        /// Send a request to the twitter api
        /// </summary>
        /// <param name="method">HTTP method("GET"|"POST"|"DELETE")</param>
        /// <param name="url">path to the API</param>
        /// <param name="postvalues">request parameters</param>
        /// <returns>string of response</returns>
        public static string TwitterAPI(string method, string url, Dictionary<string, string> postvalues, bool withAuth)
        {
            // With withAuth the currently selected account from Conf is used; without it the
            // null-account overload sends no Authorization header.
            if (withAuth)
            {
                return TwitterAPI(method, url, postvalues, Conf.Accounts[Conf.SelectedUser]);
            }
            else
            {
                return TwitterAPI(method, url, postvalues, (Account)null);
            }
        }

        public static void ClearAccess()
        {
            // Sends a plain GET to a fixed local URL with the configured timeout and proxy, reads
            // and discards any body and ignores every error. TwitterAPI calls it before each
            // retry.
            WebRequest wr = WebRequest.Create("http://localhost/zzz");
            wr.Method = "GET";
            wr.Timeout = Conf.ConnectionTimeoutSec * 1000;
            if (Conf.ProxyEnabled)
            {
                wr.Proxy = new WebProxy(Conf.ProxyAddress);
            }
            else
            {
                wr.Proxy = new WebProxy();
            }

            // Both catch blocks are empty, so a refused connection or timeout here never reaches
            // the caller.
            try
            {
                using (WebResponse response = wr.GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
                        {
                            sr.ReadToEnd();
                            sr.Close();
                        }
                        stream.Close();
                    }
                    response.Close();
                }
            }
            catch (WebException)
            {
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Send a request to the twitter api
        /// </summary>
        /// <param name="method">HTTP method("GET"|"POST"|"DELETE")</param>
        /// <param name="url">path to the API</param>
        /// <param name="postvalues">request parameters</param>
        /// <param name="account">using account</param>
        /// <returns>string of response</returns>
        public static string TwitterAPI(string method, string url, Dictionary<string, string> postvalues, Account account)
        {
            // Performs one API call with retries and returns the response body, or null on an
            // unknown method, an abort, a failed body write or when every attempt fails. For Basic
            // accounts the Authorization header is added to each attempt. Failures are described
            // in ErrorMessage. With Conf.ConnectionRetryNum at 2, three attempts are made at most.
            string responseText = null;
            // Reset at entry, so an abort requested before this call starts is dropped.
            AbortThread = false;

            Uri uri = new Uri(url);
            int retryCount = 0;

            // Cleared before the method check, so the unknown-method text is the only error text
            // in that case.
            _error_message = "";

            // Only GET, POST and DELETE are allowed; anything else returns null without any
            // network access.
            if (method != "GET" && method != "POST" && method != "DELETE")
            {
                _error_message = string.Format("Unknown method({0}).", method);
                return null;
            }
            string authInformation = "";

            if (account != null)
            {
                // Accounts with oauth false use Basic authentication: "screen_name:password"
                // encoded as ASCII and then Base64.
                if (account.oauth == false)
                {
                    // BASIC認証
                    byte[] basic = Encoding.ASCII.GetBytes(account.screen_name + ":" + account.password);
                    authInformation = "Basic " + Convert.ToBase64String(basic);
                }
                else
                {
                    OAuthHelper oauth = new OAuthHelper(method, url, postvalues);
                    oauth.AccessToken = account.access_token;
                    oauth.AccessTokenSecret = account.access_token_secret;
                    oauth.Update();
                }
            }

            // Encoded once before the loop. GET and DELETE carry it in the query string, POST
            // carries it in the body.
            string url_parameters = JoinParameters(postvalues);

            string url_api;
            if (method == "POST")
            {
                // POST keeps the bare URL so the parameters go only in the body.
                url_api = url;
            }
            else
            {
                // An empty or null dictionary gives the bare URL with no trailing '?'.
                if (string.IsNullOrEmpty(url_parameters))
                {
                    url_api = url;
                }
                else
                {
                    url_api = string.Format("{0}?{1}", url, url_parameters);
                }
            }

            // Each pass builds a fresh WebRequest. The loop ends through break after a read or a
            // final failure, through continue for a retry with no Status header, or through an
            // early return.
            while (true)
            {
                // Attempts after the first are preceded by ClearAccess.
                if (retryCount > 0)
                {
                    ClearAccess();
                }
                // Setting ServicePointManager.CertificatePolicy affects the whole process, not
                // just this request.
                if (url_api.StartsWith("https://"))
                {
                    ServicePointManager.CertificatePolicy = new MyPolicy();
                }

                WebRequest wr = WebRequest.Create(url_api);
                wr.Method = method;
                // Only a Basic account adds an Authorization header; account is non-null whenever
                // authInformation is non-empty, so the oauth check cannot dereference null.
                if (!string.IsNullOrEmpty(authInformation) && account.oauth == false)
                {
                    wr.Headers["Authorization"] = authInformation;
                }
                // ConnectionTimeoutSec is in seconds; the request timeout is in milliseconds, so
                // 30 becomes 30000.
                wr.Timeout = Conf.ConnectionTimeoutSec * 1000;
                if (Conf.ProxyEnabled)
                {
                    // A proxy built from the configured address when enabled. Otherwise an empty
                    // WebProxy is set, which has no address and so sends requests directly.
                    wr.Proxy = new WebProxy(Conf.ProxyAddress);
                }
                else
                {
                    wr.Proxy = new WebProxy();
                }
                // Turns off the Expect: 100-continue handshake for the service point of this URL,
                // so POST bodies are sent straight away.
                ServicePointManager.FindServicePoint(url, wr.Proxy).Expect100Continue = false;

                // First abort check, before any data is sent.
                if (AbortThread)
                {
                    AbortThread = false;
                    return null;
                }

                if (method == "POST")
                {
                    string ContentType = "application/x-www-form-urlencoded";
                    // A caller can send a non-form body by putting "Content-Type" and
                    // "Content-Data" keys in the dictionary. The body is then the raw Content-Data
                    // string with a no-cache header, and it must contain both keys.
                    if (postvalues.ContainsKey("Content-Type"))
                    {
                        ContentType = postvalues["Content-Type"];
                        url_parameters = postvalues["Content-Data"];
                        wr.Headers.Add("Cache-Control", "no-cache");
                    }
                    byte[] requestData;
                    // Form bodies are UTF-8 encoded; any other content type is encoded as ASCII,
                    // which replaces characters above 127 with '?'.
                    if (ContentType == "application/x-www-form-urlencoded")
                    {
                        requestData = Encoding.UTF8.GetBytes(url_parameters);

                    }
                    else
                    {
                        requestData = Encoding.ASCII.GetBytes(url_parameters);
                    }
                    wr.ContentType = ContentType;
                    wr.ContentLength = requestData.Length;
                    // With an empty body no request stream is opened, but ContentLength is still
                    // set to 0.
                    if (requestData.Length > 0)
                    {
                        try
                        {
                            using (Stream sw = wr.GetRequestStream())
                            {
                                sw.Write(requestData, 0, requestData.Length);
                                sw.Close();
                            }
                        }
                        catch (WebException ee)
                        {
                            // A failed body write ends the call with null. The Status header of an
                            // error response is recorded when present, otherwise the exception
                            // message.
                            if (ee.Response != null)
                            {
                                _error_message += ee.Response.Headers["Status"] + "\n";
                                ee.Response.Close();
                            }
                            else
                            {
                                _error_message += ee.Message + "\n";
                            }
                            return null;
                        }
                        catch (ObjectDisposedException ee)
                        {
                            // Unlike the other write failures, a disposed-object error is only
                            // recorded and the code goes on to request the response.
                            _error_message += ee.Message + "\n";
                        }
                        catch (Exception ee)
                        {
                            _error_message += ee.Message + "\n";
                            return null;
                        }
                    }
                }

                try
                {
                    // Second abort check, just before waiting for the response.
                    if (AbortThread)
                    {
                        AbortThread = false;
                        return null;
                    }
                    using (WebResponse response = wr.GetResponse())
                    {
                        // A response without a Status header counts as a failed attempt. The code
                        // sleeps 3 seconds and retries while retryCount stays within
                        // ConnectionRetryNum; once the limit is passed, that last response is read
                        // and returned anyway.
                        if (response.Headers["Status"] == null)
                        {
                            retryCount++;
                            if (retryCount <= Conf.ConnectionRetryNum)
                            {
                                response.Close();
                                System.Threading.Thread.Sleep(3000);
                                continue;
                            }
                        }

                        try
                        {
                            // Header parsing errors are swallowed, so a response without
                            // rate-limit headers leaves the previous values in place.
                            RateLimitLimit = int.Parse(response.Headers["X-RateLimit-Limit"]);
                            RateLimitRemaining = int.Parse(response.Headers["X-RateLimit-Remaining"]);

                        }
                        catch
                        {
                        }
                        

                        using (Stream stream = response.GetResponseStream())
                        {
                            using (MemoryStream ms = new MemoryStream())
                            {
                                byte[] bff = new byte[512];
                                // The body is read in 512-byte chunks until ContentLength bytes
                                // have arrived or the stream ends. A response reporting -1 (no
                                // Content-Length, or chunked) is read until the stream ends.
                                long rd = response.ContentLength;
                                while (rd != 0)
                                {
                                    if (AbortThread)
                                    {
                                        AbortThread = false;
                                        return responseText;
                                    }

                                    int bytesRead = stream.Read(bff, 0, bff.Length);
                                    ms.Write(bff, 0, bytesRead);
                                    if (bytesRead == 0) break;
                                    rd -= bytesRead;
                                }
                                // Rewinds the buffer so the reader starts at the first byte
                                // received; the whole body is decoded as UTF-8.
                                ms.Seek(0, SeekOrigin.Begin);
                                using (StreamReader sr = new StreamReader(ms, Encoding.UTF8))
                                {
                                    responseText = sr.ReadToEnd();
                                    sr.Close();
                                }
                                ms.Close();
                            }

                            stream.Close();
                        }
                        response.Close();
                    }
                    // Leaves the loop after a successful read so the body is returned.
                    break;
                }
                catch (WebException ee)
                {
                    _error_message += ee.Message + "\n";
                    // An error response that has a Status header ends retries at once.
                    // ErrorMessage is replaced by that status line, dropping earlier text, and
                    // null is returned.
                    if (ee.Response != null && ee.Response.Headers["Status"]!=null)
                    {
                        _error_message = ee.Response.Headers["Status"]+"\n";
                        ee.Response.Close();
                        break;
                    }
                    else
                    {
                        // The error response holds a pooled connection until it is closed.
                        if (ee.Response != null) ee.Response.Close();
                        // Failures without a status line are retried. With ConnectionRetryNum 2
                        // the count reaches 1, 2 and then 3, and the third failure breaks, so
                        // three attempts in total.
                        retryCount++;
                        if (retryCount > Conf.ConnectionRetryNum)
                        {
                            break;
                        }
                    }
                    
                }
                catch (ObjectDisposedException ee)
                {
                    // A disposed-object error while getting or reading the response is not
                    // retried.
                    _error_message += ee.Message + "\n";
                    break;
                }
                catch (Exception ee)
                {
                    _error_message += ee.Message + "\n";
                    // Any other exception is retried under the same count and limit as network
                    // errors.
                    retryCount++;
                    if (retryCount > Conf.ConnectionRetryNum)
                    {
                        break;
                    }
                }
            }

            // Null unless a body was read; a body read on the final attempt after missing Status
            // headers is also returned.
            return responseText;
        }

        /// <summary>
        /// Builds a "key=value&amp;key=value" string from the dictionary. Keys are used as given
        /// and values are URL-encoded with HttpUtility.UrlEncode, which writes spaces as '+'. A
        /// null or empty dictionary gives "".
        /// </summary>
        public static string JoinParameters(Dictionary<string, string> param)
        {
            if (param == null || param.Count == 0)
            {
                return "";
            }

            List<string> kv = new List<string>();
            foreach (string key in param.Keys)
            {
                kv.Add(string.Format("{0}={1}", key, HttpUtility.UrlEncode(param[key])));
            }
            // The finished "key=value" strings are sorted, not the keys, so order is
            // deterministic. For example {b:"x y", a:"1"} gives "a=1&b=x+y".
            kv.Sort();
            return String.Join("&", kv.ToArray());
        }

        /// <summary>
        /// Get the Information's font
        /// </summary>
        public static Font InformationFontStyle { get => _infoFontStyle; }
        /// <summary>
        /// Set a string font style that is drawn in information
        /// </summary>
        /// <param name="font">font</param>
        public static void SetInformationFont(Font font)
        {
            // Replaces the information font and re-measures the sample string, so
            // InformationFontSize stays in step with the new font.
            _infoFontStyle = font;
            _sizeFontInfo = GraphicExtentions.MeasureString("test", _infoFontStyle);
        }
        /// <summary>
        /// Get font size
        /// </summary>
        public static SizeF InformationFontSize { get => _sizeFontInfo; }

        /// <summary>
        /// Basic image for tweet drawing
        /// </summary>
        public static Bitmap WorkBitmap { get => _work; }

        /// <summary>
        /// Settable so callers can clear or set the shared error text themselves.
        /// </summary>
        public static string ErrorMessage { get => _error_message; set => _error_message = value; }

        public static void public_timeline()
        {
        }

        /// <summary>
        /// Prepares a signed home-timeline request without sending it. count is always sent,
        /// since_id and max_id only when positive, and entities are requested.
        /// </summary>
        public static AsyncWebRequest make_async_home_timeline(long since_id, long max_id, int count)
        {
            string method = "GET";
            string target = "https://api.twitter.com/1/statuses/home_timeline.json";
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("count", count.ToString());
            if (since_id > 0)
            {
                param.Add("since_id", since_id.ToString());
            }
            if (max_id > 0)
            {
                param.Add("max_id", max_id.ToString());
            }
            param.Add("include_entities", "1");

            var oauth = new OAuthHelper(method, target, param);
            oauth.Update();
            return new AsyncWebRequest(oauth.Method, oauth.Url, oauth.PostParameters);

        }

        /// <summary>
        /// Loads cached home-timeline JSON files named "{username}_tl_*.json" from the data folder,
        /// newest name first, into list through the shared user cache, and returns the ids read.
        /// </summary>
        public static List<long> home_timeline_load(string username, Dictionary<long, TwitterStatus> list)
        {
            _error_message = "";
            List<long> result = new List<long>();

            List<string> files = new List<string>();

            foreach (string str in System.IO.Directory.GetFiles(Conf.DataFolder, string.Format("{0}_tl_*.json", username)))
            {
                files.Add(str);
            }

            // Sorted and then reversed, so file names that sort later are read first.
            files.Sort();
            files.Reverse();

            foreach (string file in files)
            {
                // The size check runs only before each file, so one file can push list past 20.
                // With 15 entries and a file of 10, list ends at 25 and every file after it is
                // deleted.
                if (list.Count < 20)
                {
                    Json.JsonObject json;
                    // Json.Parse returns a collection; only its first element, the array of
                    // statuses, is used.
                    using (System.IO.StreamReader sr = System.IO.File.OpenText(file))
                        json = Json.Json.Parse(sr)[0];
                    result.AddRange(dive.Twitter.JsonParseStatuses(json, list));
                }
                else
                {
                    // Files beyond the first 20 statuses are deleted from disk, so the cache keeps
                    // only the newest files.
                    System.IO.File.Delete(file);
                }


            }
            return result;
        }

        #region USER TIMELINE

        /// <summary>
        /// A user id of 0 means the authenticated user: it is passed on as an empty name, which
        /// leaves the id out of the URL.
        /// </summary>
        public static AsyncWebRequest make_async_user_timeline(long userid, long since_id, long max_id, int count)
        {
            if (userid == 0)
            {
                return make_async_user_timeline("", since_id, max_id, count);
            }
            else
            {
                return make_async_user_timeline(userid.ToString(), since_id, max_id,count);
            }
        }

        /// <summary>
        /// The user name or id becomes a path segment, as in ".../user_timeline/{name}.json"; an
        /// empty name gives ".../user_timeline.json".
        /// </summary>
        public static AsyncWebRequest make_async_user_timeline(string username, long since_id, long max_id, int count)
        {
            string method = "GET";
            string target_base = "https://api.twitter.com/1/statuses/user_timeline";
            StringBuilder target = new StringBuilder();
            target.Append(target_base);
            if (!string.IsNullOrEmpty(username))
            {
                target.Append("/");
                target.Append(username);
            }
            target.Append(".json");

            Dictionary<string, string> param = new Dictionary<string, string>();

            if (since_id > 0)
            {
                param.Add("since_id", since_id.ToString());
            }

            if (max_id > 0)
            {
                param.Add("max_id", max_id.ToString());
            }

            // count is sent only when positive and not 20; any other value is left out of the
            // request.
            if (count > 0 && count != 20)
            {
                param.Add("count", count.ToString());
            }

            param.Add("include_entities", "1");
            // include_rts asks for retweets in the user timeline as well.
            param.Add("include_rts", "true");

            // The helper signs the request and supplies the method, URL and parameters for the
            // AsyncWebRequest, so only what it returns is sent.
            var oauth = new OAuthHelper(method, target.ToString(), param);
            oauth.Update();
            return new AsyncWebRequest(oauth.Method, oauth.Url, oauth.PostParameters);
        }

        #endregion

        /// <summary>
        /// Prepares a signed mentions request. Unlike the user timeline, count is sent for any
        /// non-zero value, including negative ones.
        /// </summary>
        public static AsyncWebRequest make_async_mentions(long since_id, long max_id, int count)
        {
            string method = "GET";
            string target_base = "https://api.twitter.com/1/statuses/mentions.json";
            StringBuilder target = new StringBuilder();
            target.Append(target_base);

            Dictionary<string, string> param = new Dictionary<string, string>();

            if (count != 0)
            {
                param.Add("count", count.ToString());
            }

            if (since_id > 0)
            {
                param.Add("since_id", since_id.ToString());
            }

            if (max_id > 0)
            {
                param.Add("max_id", max_id.ToString());
            }

            param.Add("include_entities", "1");

            var oauth = new OAuthHelper(method, target.ToString(), param);
            oauth.Update();
            return new AsyncWebRequest(oauth.Method, oauth.Url, oauth.PostParameters);
        }

        /// <summary>
        /// Same cache loading as home_timeline_load, but for files named
        /// "{username}_mention_*.json", with the same 20-entry cut-off and deletion of older files.
        /// </summary>
        public static List<long> mentions_load(string username, Dictionary<long, TwitterStatus> list)
        {
            _error_message = "";
            List<long> result = new List<long>();

            List<string> files = new List<string>();

            foreach (string str in System.IO.Directory.GetFiles(Conf.DataFolder, string.Format("{0}_mention_*.json", username)))
            {
                files.Add(str);
            }

            files.Sort();
            files.Reverse();

            foreach (string file in files)
            {
                if (list.Count < 20)
                {
                    Json.JsonObject json;
                    using (System.IO.StreamReader sr = System.IO.File.OpenText(file))
                        json = Json.Json.Parse(sr)[0];
                    result.AddRange(dive.Twitter.JsonParseStatuses(json, list));
                }
                else
                {
                    System.IO.File.Delete(file);
                }


            }
            return result;
        }

        /// <summary>
        /// Prepares a signed request for retweets by the accounts the user follows, with the same
        /// parameter rules as mentions.
        /// </summary>
        public static AsyncWebRequest make_async_retweeted_to_me(long since_id, long max_id, int count)
        {
            string method = "GET";
            string target_base = "https://api.twitter.com/1/statuses/retweeted_to_me.json";
            StringBuilder target = new StringBuilder();
            target.Append(target_base);

            Dictionary<string, string> param = new Dictionary<string, string>();

            if (count != 0)
            {
                param.Add("count", count.ToString());
            }

            if (since_id > 0)
            {
                param.Add("since_id", since_id.ToString());
            }

            if (max_id > 0)
            {
                param.Add("max_id", max_id.ToString());
            }

            param.Add("include_entities", "1");

            var oauth = new OAuthHelper(method, target.ToString(), param);
            oauth.Update();
            return new AsyncWebRequest(oauth.Method, oauth.Url, oauth.PostParameters);
        }

        /// <summary>
        /// Prepares a signed request for the user's own retweets, with the same parameter rules as
        /// mentions.
        /// </summary>
        public static AsyncWebRequest make_async_retweeted_by_me(long since_id, long max_id, int count)
        {
            string method = "GET";
            string target_base = "https://api.twitter.com/1/statuses/retweeted_by_me.json";
            StringBuilder target = new StringBuilder();
            target.Append(target_base);

            Dictionary<string, string> param = new Dictionary<string, string>();

            if (count != 0)
            {
                param.Add("count", count.ToString());
            }

            if (since_id > 0)
            {
                param.Add("since_id", since_id.ToString());
            }

            if (max_id > 0)
            {
                param.Add("max_id", max_id.ToString());
            }

            param.Add("include_entities", "1");

            var oauth = new OAuthHelper(method, target.ToString(), param);
            oauth.Update();
            return new AsyncWebRequest(oauth.Method, oauth.Url, oauth.PostParameters);
        }

        /// <summary>
        /// Same parameter rules as the other retweet requests, but the URL uses the twitter.com
        /// host without the "/1" version segment.
        /// </summary>
        public static AsyncWebRequest make_async_retweets_of_me(long since_id, long max_id, int count)
        {
            string method = "GET";
            string target_base = "https://twitter.com/statuses/retweets_of_me.json";
            StringBuilder target = new StringBuilder();
            target.Append(target_base);

            Dictionary<string, string> param = new Dictionary<string, string>();

            if (count != 0)
            {
                param.Add("count", count.ToString());
            }

            if (since_id > 0)
            {
                param.Add("since_id", since_id.ToString());
            }

            if (max_id > 0)
            {
                param.Add("max_id", max_id.ToString());
            }

            param.Add("include_entities", "1");

            var oauth = new OAuthHelper(method, target.ToString(), param);
            oauth.Update();
            return new AsyncWebRequest(oauth.Method, oauth.Url, oauth.PostParameters);
        }

        /// <summary>
        /// Fetches one status synchronously with the selected account and parses it through the
        /// shared user cache. Returns null when the request fails or the parser rejects the status,
        /// including when it matches the filter.
        /// </summary>
        public static TwitterStatus status_show(long statusid)
        {
            string method = "GET";
            string target = string.Format("https://api.twitter.com/1/statuses/show/{0}.json", statusid);
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("include_entities", "1");

            string str = TwitterAPI(method, target, param, true);
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }
            // The response text is turned back into UTF-8 bytes because the JSON parser reads from
            // a stream.
            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(str));
            Json.JsonObject json = Json.Json.Parse(ms)[0];
            ms.Close();
            TwitterStatus reply = JsonParseStatus(json);
            return reply;
        }

        /// <summary>
        /// Update status
        /// </summary>
        /// <param name="account">using account</param>
        /// <param name="status">Status object</param>
        public static void status_update(Account account, Status status)
        {
            // Posts a new status as the given account. The response is discarded, so success or
            // failure shows only through ErrorMessage.
            string method = "POST";
            string target = "https://api.twitter.com/1/statuses/update.json";
            Dictionary<string, string> param = new Dictionary<string, string>();

            param.Add("status", status.status);

            // A reply id of 0 means the status is not a reply.
            if (status.in_reply_to_status_id != 0)
            {
                param.Add("in_reply_to_status_id", status.in_reply_to_status_id.ToString());

            }

            if (status.geo_enable)
            {
                // Coordinates are formatted with the invariant culture so the decimal separator is
                // always '.', whatever the system locale.
                param.Add("lat", status.geo_lat.ToString(System.Globalization.CultureInfo.InvariantCulture));
                param.Add("long", status.geo_long.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            TwitterAPI(method, target, param, account);
        }

        /// <summary>
        /// Destroy Status
        /// </summary>
        /// <param name="id">status id</param>
        public static string status_destroy(long id)
        {
            // Deletes a status with the selected account and returns the raw response, or null on
            // failure; this endpoint is asked for XML, not JSON.
            string method = "POST";
            string target = "https://api.twitter.com/1/statuses/destroy/" + id.ToString() + ".xml";
            Dictionary<string, string> param = new Dictionary<string, string>();
            string str = TwitterAPI(method, target, param, true);
            return str;
        }

        public static void status_retweet(long id)
        {
            // Retweets a status with the selected account; the response is discarded.
            string method = "POST";
            string target = string.Format("https://api.twitter.com/1/statuses/retweet/{0}.json", id);
            Dictionary<string, string> param = new Dictionary<string, string>();
            TwitterAPI(method, target, param, true);
        }

        /// <summary>
        /// Prepares a signed request for the people a user follows, 20 per page. userid 0 means the
        /// authenticated user. Both cursors are reset to "0" here.
        /// </summary>
        public static AsyncWebRequest make_async_friends(string cursor, long userid)
        {
            string method = "GET";
            previous_cursor = "0";
            next_cursor = "0";
            string target;
            if (userid == 0)
            {
                target = "https://api.twitter.com/1/statuses/friends.json";
            }
            else
            {
                target = string.Format("https://api.twitter.com/1/statuses/friends/{0}.json",userid);
            }
            Dictionary<string, string> param = new Dictionary<string, string>();
            // A cursor of "0" is turned into "-1", which asks for the first page; any other value
            // is passed as given.
            if (cursor != "0")
            {
                param.Add("cursor", cursor.ToString());
            } else
            {
                param.Add("cursor", "-1");
            }
            param.Add("count", "20");

            var oauth = new OAuthHelper(method, target, param);
            oauth.Update();
            return new AsyncWebRequest(oauth.Method, oauth.Url, oauth.PostParameters);
        }

        /// <summary>
        /// Same as make_async_friends but for followers: userid 0 is the authenticated user, 20 per
        /// page, and cursor "0" becomes "-1".
        /// </summary>
        public static AsyncWebRequest make_async_followers(string cursor, long userid)
        {
            string method = "GET";
            previous_cursor = "0";
            next_cursor = "0";
            string target;
            if (userid == 0)
            {
                target = "https://api.twitter.com/1/statuses/followers.json";
            }
            else
            {
                target = string.Format("https://api.twitter.com/1/statuses/followers/{0}.json", userid);
            }
            Dictionary<string, string> param = new Dictionary<string, string>();
            if (cursor != "0")
            {
                param.Add("cursor", cursor.ToString());
            }
            else
            {
                param.Add("cursor", "-1");
            }
            param.Add("count", "20");

            var oauth = new OAuthHelper(method, target, param);
            oauth.Update();
            return new AsyncWebRequest(oauth.Method, oauth.Url, oauth.PostParameters);
        }

        /// <summary>
        /// [Sync]
        /// </summary>
        public static string users_show(string screenName, Account account)
        {
            // Fetches a user's profile synchronously and returns the JSON text. The screen name is
            // put into the path as given, without encoding.
            string method = "GET";
            string target = string.Format("https://api.twitter.com/1/users/show/{0}.json", screenName);
            Dictionary<string, string> param = new Dictionary<string, string>();
            string res = TwitterAPI(method, target, param, account);
            // A failed request yields "" rather than null, so callers need only one emptiness
            // check.
            if (string.IsNullOrEmpty(res))
            {
                res = "";
            }
            return res;
        }

        /// <summary>
        /// Prepares a signed request for received direct messages: count when non-zero, ids only
        /// when positive.
        /// </summary>
        public static AsyncWebRequest make_async_direct_messages(long since_id, long max_id, int count)
        {
            string method = "GET";
            string target = "https://api.twitter.com/1/direct_messages.json";
            Dictionary<string, string> param = new Dictionary<string, string>();
            if (count != 0)
            {
                param.Add("count", count.ToString());
            }
            if (since_id > 0)
            {
                param.Add("since_id", since_id.ToString());
            }
            if (max_id > 0)
            {
                param.Add("max_id", max_id.ToString());
            }
            param.Add("include_entities", "1");

            var oauth = new OAuthHelper(method, target, param);
            oauth.Update();
            return new AsyncWebRequest(oauth.Method, oauth.Url, oauth.PostParameters);
        }

        /// <summary>
        /// Prepares a signed request for sent direct messages; a count of zero or less becomes 20,
        /// and there is no since_id.
        /// </summary>
        public static AsyncWebRequest make_async_direct_messages_sent(long max_id, int count)
        {
            string method = "GET";
            string target = "https://api.twitter.com/1/direct_messages/sent.json";
            Dictionary<string, string> param = new Dictionary<string, string>();
            if (count > 0)
            {
                param.Add("count", count.ToString());
            }
            else
            {
                param.Add("count", "20");
            }
            if (max_id > 0)
            {
                param.Add("max_id", max_id.ToString());
            }

            var oauth = new OAuthHelper(method, target, param);
            oauth.Update();
            return new AsyncWebRequest(oauth.Method, oauth.Url, oauth.PostParameters);
        }

        /// <summary>
        /// Sends a direct message as the given account; the response is discarded.
        /// </summary>
        public static void direct_messages_new(string message, string username, Account account)
        {
            string method = "POST";
            string target = "https://api.twitter.com/1/direct_messages/new.json";
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("user", username);
            param.Add("text", message);
            TwitterAPI(method, target, param, account);
        }

        /// <summary>
        /// Deletes a direct message with the selected account; the response is discarded.
        /// </summary>
        public static void direct_messages_destroy(long statusid)
        {
            string method = "POST";
            string target = string.Format("https://api.twitter.com/1/direct_messages/destroy/{0}.json", statusid);
            TwitterAPI(method, target, new Dictionary<string, string>(), true);
        }

        public static string friendships_create(long userid)
        {
            // Follows a user with the selected account and returns the raw response, or null on
            // failure.
            string method = "POST";
            string target = string.Format("https://api.twitter.com/1/friendships/create/{0}.json", userid);
            return TwitterAPI(method, target, new Dictionary<string, string>(), true);
        }

        public static string friendships_destroy(long userid)
        {
            // Unfollows a user with the selected account and returns the raw response, or null on
            // failure.
            string method = "POST";
            string target = string.Format("https://api.twitter.com/1/friendships/destroy/{0}.json", userid);
            return TwitterAPI(method, target, new Dictionary<string, string>(), true);
        }

        public static void friends_ids()
        {

        }

        public static void followers_ids()
        {

        }

        /// <summary>
        /// [sync]
        /// </summary>
        /// <returns></returns>
        public static string verify_credentials()
        {
            // Checks the selected account's credentials synchronously and returns the user JSON,
            // or null when the call fails.
            string method = "GET";
            string target = "https://api.twitter.com/1/account/verify_credentials.json";
            Dictionary<string, string> param = new Dictionary<string, string>();
            string str = TwitterAPI(method, target, param, true);
            return str;
        }

        public static void end_session()
        {
        }

        public static void update_location()
        {
        }

        public static void rate_limit_status()
        {
        }

        public static void update_profile()
        {
        }

        public static AsyncWebRequest make_async_favorites(int page)
        {
            // An empty user id means the authenticated user's favorites.
            return make_async_favorites(page, "");
        }

        public static AsyncWebRequest make_async_favorites(int page, string userid)
        {
            string method = "GET";
            string target = "https://api.twitter.com/1/favorites";
            // With no user id the URL is ".../favorites.json"; otherwise the id becomes a path
            // segment.
            if (string.IsNullOrEmpty(userid))
            {
                target = "https://api.twitter.com/1/favorites.json";
            }
            else
            {
                target = string.Format("https://api.twitter.com/1/favorites/{0}.json", userid);
            }
            Dictionary<string, string> param = new Dictionary<string, string>();
            // Favorites are paged by page number with a fixed page size of 20; page is sent only
            // when positive.
            param.Add("count", "20");
            if (page > 0)
            {
                param.Add("page", page.ToString());
            }
            param.Add("include_entities", "1");


            var oauth = new OAuthHelper(method, target, param);
            oauth.Update();
            return new AsyncWebRequest(oauth.Method, oauth.Url, oauth.PostParameters);
        }

        public static void favorites_create(long statusid)
        {
            // Marks a status as favorite with the selected account; the response is discarded.
            string method = "POST";
            string target = string.Format("https://api.twitter.com/1/favorites/create/{0}.json", statusid);
            TwitterAPI(method, target, new Dictionary<string, string>(), true);
        }

        public static void favorites_destroy(long statusid)
        {
            // Removes a status from favorites with the selected account; the response is
            // discarded.
            string method = "POST";
            string target = string.Format("https://api.twitter.com/1/favorites/destroy/{0}.json", statusid);
            TwitterAPI(method, target, new Dictionary<string, string>(), true);
        }

        public static bool blocks_create(string id)
        {
            // Blocks a user with the selected account. Any non-empty response counts as success,
            // whatever its content.
            string method = "POST";
            string target = string.Format("https://api.twitter.com/1/blocks/create/{0}.json", id);
            Dictionary<string, string> param = new Dictionary<string, string>();
            string str = TwitterAPI(method, target, param, true);
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            return true;
        }

        public static bool blocks_destroy(string id)
        {
            // Unblocks a user; like blocks_create, a non-empty response is taken as success.
            string method = "POST";
            string target = string.Format("https://api.twitter.com/1/blocks/destroy/{0}.json", id);
            Dictionary<string, string> param = new Dictionary<string, string>();
            string str = TwitterAPI(method, target, param, true);
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            return true;
        }

        public static void blocks_exists()
        {
        }

        public static AsyncWebRequest make_async_blocks_blocking(int page)
        {
            // Prepares a signed request for blocked users, with page sent only when positive.
            string method = "GET";
            string target = "https://api.twitter.com/1/blocks/blocking.json";
            Dictionary<string, string> param = new Dictionary<string, string>();
            if (page > 0)
            {
                param.Add("page", page.ToString());
            }

            var oauth = new OAuthHelper(method, target, param);
            oauth.Update();
            return new AsyncWebRequest(oauth.Method, oauth.Url, oauth.PostParameters);
        }

        public static void blocks_blocking_ids()
        {
        }

        public static string test()
        {
            // Calls the API test endpoint with the selected account and returns its text, or ""
            // when the request fails.
            string method = "GET";
            string target = "https://api.twitter.com/1/help/test.json";
            Dictionary<string, string> param = new Dictionary<string, string>();
            string res = TwitterAPI(method, target, param, true);
            if (string.IsNullOrEmpty(res))
            {
                res = "";
            }
            return res;
        }


        public static void list_create()
        {
        }

        public static void list_update()
        {
        }


        /// <summary>
        /// Prepares a signed request for the lists owned by username. The cursor is always sent as
        /// a number, so a first-page value has to be supplied by the caller.
        /// </summary>
        public static AsyncWebRequest make_async_lists_index(string username, long cursor)
        {
            string method = "GET";
            string target = string.Format("https://api.twitter.com/1/{0}/lists.json", username);
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("cursor", cursor.ToString());

            var oauth = new OAuthHelper(method, target, param);
            oauth.Update();
            return new AsyncWebRequest(oauth.Method, oauth.Url, oauth.PostParameters);
        }

        public static void list_show()
        {
        }

        public static void list_destroy()
        {
        }

        /// <summary>
        /// Prepares a signed request for a list's statuses. This endpoint pages with per_page,
        /// which is always sent, even when zero.
        /// </summary>
        public static AsyncWebRequest make_async_lists_statuses(string username, string list_id, long since_id, long max_id, int per_page)
        {
            string method = "GET";
            string target = string.Format("https://api.twitter.com/1/{0}/lists/{1}/statuses.json", username, list_id);
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("per_page", per_page.ToString());
            if (since_id > 0)
            {
                param.Add("since_id", since_id.ToString());
            }
            if (max_id > 0)
            {
                param.Add("max_id", max_id.ToString());
            }
            param.Add("include_entities", "1");

            var oauth = new OAuthHelper(method, target, param);
            oauth.Update();
            return new AsyncWebRequest(oauth.Method, oauth.Url, oauth.PostParameters);
        }

        /// <summary>
        /// Prepares a signed request for the lists that username is a member of, with the cursor
        /// always sent.
        /// </summary>
        public static AsyncWebRequest make_async_lists_memberships(string username, long cursor)
        {
            string method = "GET";
            string target = string.Format("https://api.twitter.com/1/{0}/lists/memberships.json", username);
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("cursor", cursor.ToString());

            var oauth = new OAuthHelper(method, target, param);
            oauth.Update();
            return new AsyncWebRequest(oauth.Method, oauth.Url, oauth.PostParameters);
        }

        /// <summary>
        /// Synchronous form of make_async_lists_index using the selected account; returns "" when
        /// the request fails.
        /// </summary>
        public static string lists_index(string username, long cursor)
        {
            string method = "GET";
            string target = string.Format("https://api.twitter.com/1/{0}/lists.json", username);
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("cursor", cursor.ToString());
            string res = TwitterAPI(method, target, param, true);
            if (string.IsNullOrEmpty(res))
            {
                res = "";
            }
            return res;
        }

        /// <summary>
        /// Asks for the lists that include the user, restricted to lists owned by the authenticated
        /// user, and returns the JSON text or "".
        /// </summary>
        public static string lists_memberships_filter_to_owned_lists(string user)
        {
            string method = "GET";
            string target = string.Format("https://api.twitter.com/1/{0}/lists/memberships.json", user);
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("filter_to_owned_lists", "true");
            string res = TwitterAPI(method, target, param, true);
            if (string.IsNullOrEmpty(res))
            {
                res = "";
            }
            return res;
        }

        /// <summary>
        /// Prepares a signed request for the lists that username subscribes to, with the cursor
        /// always sent.
        /// </summary>
        public static AsyncWebRequest make_async_lists_subscriptions(string username, long cursor)
        {
            string method = "GET";
            string target = string.Format("https://api.twitter.com/1/{0}/lists/subscriptions.json", username);
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("cursor", cursor.ToString());

            var oauth = new OAuthHelper(method, target, param);
            oauth.Update();
            return new AsyncWebRequest(oauth.Method, oauth.Url, oauth.PostParameters);
        }

        public static void lists_members_get()
        {
        }

        /// <summary>
        /// Adds a member to a list and returns "OK" or the error text. The result depends on
        /// ErrorMessage only, which TwitterAPI clears at its start, so any recorded failure,
        /// including a retried one that later succeeded, is reported.
        /// </summary>
        public static string lists_members_post(string user, string list, string member)
        {
            string method = "POST";
            string target = string.Format("https://api.twitter.com/1/{0}/{1}/members.json", user, list);
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("id", member);
            TwitterAPI(method, target, param, true);
            if (!string.IsNullOrEmpty(_error_message))
            {
                return _error_message;
            }
            else
            {
                return "OK";
            }
        }

        public static string lists_members_delete(string user, string list, string member)
        {
            // Removes a member using the DELETE method, so the id travels in the query string; it
            // returns "OK" or the error text just as lists_members_post does.
            string method = "DELETE";
            string target = string.Format("https://api.twitter.com/1/{0}/{1}/members.json", user, list);
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("id", member);
            TwitterAPI(method, target, param, true);
            if (!string.IsNullOrEmpty(_error_message))
            {
                return _error_message;
            }
            else
            {
                return "OK";
            }
        }

        public static void lists_members_exists()
        {
        }

        public static void lists_subscribers_get()
        {
        }
        public static void lists_subscribers_post()
        {
        }

        public static void lists_subscribers_delete()
        {
        }


        public static void downtime_schedule()
        {
        }

        /// <summary>
        /// Prepares a signed request to the separate search host, 25 results per page, with ids
        /// only when positive and lang only when non-empty.
        /// </summary>
        public static AsyncWebRequest make_async_search(string text, string lang, long max_id, long since_id)
        {
            string method = "GET";
            string target = "https://search.twitter.com/search.json";
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("q", text);
            param.Add("rpp", "25");
            param.Add("include_entities", "1");
            if (max_id > 0)
            {
                param.Add("max_id", max_id.ToString());
            }
            if (since_id > 0)
            {
                param.Add("since_id", since_id.ToString());
            }
            if (!string.IsNullOrEmpty(lang)) 
            {
                param.Add("lang", lang);
            }

            var oauth = new OAuthHelper(method, target, param);
            oauth.Update();
            return new AsyncWebRequest(oauth.Method, oauth.Url, oauth.PostParameters);
        }

        public static void trends()
        {
        }

        /// <summary>
        /// Loads icons for each user in turn, stopping early when an icon download ends with error
        /// code 1, and runs the update callback after each user. Exceptions end the loop and leave
        /// their message in ErrorMessage instead of being thrown.
        /// </summary>
        public static void DownloadUsersImages(Dictionary<long, TwitterUser> users, bool tosave, FormUpdateCall updateCall)
        {
            try
            {
                foreach (long userid in users.Keys)
                {
                    LoadUserImage(users[userid], tosave);
                    // Error code 1 is any web failure other than an HTTP 403, so one such failure
                    // stops further downloads in this pass.
                    if (_iconDownLoadError == 1)
                    {
                        break;
                    }
                    // The callback runs even when the user needed no download.
                    if (updateCall != null)
                    {
                        updateCall();
                    }
                }
            }
            catch (ObjectDisposedException e)
            {
                _error_message = e.Message;
            }
            catch (InvalidOperationException e)
            {
                // If the dictionary is changed while it is being enumerated, the enumerator throws
                // InvalidOperationException; it ends the loop and is recorded here.
                _error_message = e.Message;
            }
            catch (Exception e)
            {
                _error_message = e.Message;
            }
        }

        /// <summary>
        /// Downloads a user's icon when none was loaded or the last one is older than
        /// Conf.IconImageRemainingMinutes; with 60 minutes, an icon loaded 61 minutes ago is
        /// fetched again. It can save the icon to disk and returns false only in the case noted
        /// below.
        /// </summary>
        public static bool LoadUserImage(TwitterUser user, bool tosave)
        {
            if (user.ImageTimestamp == DateTime.MinValue || user.ImageTimestamp <= DateTime.Now.AddMinutes(-Conf.IconImageRemainingMinutes))
            {
                // Users without a profile image URL are skipped and count as success.
                string url = user.ProfileImageUrl;
                if (!string.IsNullOrEmpty(url))
                {
                    Image userimage = Twitter.LoadScreenImage(url);
                    if (userimage != null)
                    {
                        // LoadScreenImage builds the image as a Bitmap, so the cast holds for any
                        // image it returns.
                        user.ScreenImage = (Bitmap)userimage;
                        if (tosave)
                        {
                            user.SaveIconImage();
                        }
                        // The timestamp moves only on success, so a failed download is tried again
                        // on the next call.
                        user.ImageTimestamp = DateTime.Now;
                    }
                    else if (_iconDownLoadError == 1 && user.ProfileImageUrl != "http://static.twitter.com/images/default_profile_normal.png")
                    {
                        // False is returned only when the download failed with error code 1 and
                        // the URL is not the default profile image; other failures still return
                        // true.
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Downloads an image with a 15-second timeout and the configured proxy and returns it, or
        /// null when nothing is downloaded or the download fails. It sets _iconDownLoadError and,
        /// on failure, ErrorMessage.
        /// </summary>
        public static Image LoadScreenImage(string url)
        {
            Image userimage = null;
            WebRequest req = null;
            try
            {
                // Reset first so the error code always describes this call only.
                _iconDownLoadError = 0;

                
                // Nothing is downloaded when the current theme's icon size is zero or less, or the
                // URL is empty; the result is then null with error code 0.
                if (Conf.CurrentTheme.IconSize > 0 && !string.IsNullOrEmpty(url))
                {
                    req = WebRequest.Create(url);
                    req.Timeout = 15000;
                    if (Conf.ProxyEnabled)
                    {
                        req.Proxy = new WebProxy(Conf.ProxyAddress);
                    }
                    else
                    {
                        req.Proxy = new WebProxy();
                    }

                    try
                    {
                        using (WebResponse response = req.GetResponse())
                        {
                            using (Stream stream = response.GetResponseStream())
                            {
                                // The bitmap is decoded from the response stream before the stream
                                // is closed.
                                userimage = new Bitmap(stream);
                                stream.Close();
                            }
                            response.Close();
                        }
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                    catch (WebException ee)
                    {
                        // The Status header of an error response is preferred over the exception
                        // message when present.
                        if (ee.Response != null && ee.Response.Headers["Status"] != null)
                        {
                            _error_message = ee.Response.Headers["Status"];
                        }
                        else
                        {
                            _error_message = ee.Message;
                        }
                        // Any error text containing "403" leaves the code at 0; every other web
                        // failure sets 1, which stops DownloadUsersImages.
                        if (_error_message.IndexOf("403") != -1)
                        {
                            _iconDownLoadError = 0;
                        }
                        else
                        {
                            _iconDownLoadError = 1;
                        }
                    }
                    catch (Exception ee)
                    {
                        _error_message = ee.Message;
                        // Non-web failures, such as data that cannot be decoded as an image, set
                        // code 2, which does not stop the batch.
                        _iconDownLoadError = 2;
                    }
                }
            }
            catch
            {
                // The outer handler catches anything thrown outside the inner try, such as while
                // creating the request, and aborts the request.
                req.Abort();
            }

            return userimage;
        }

        /// <summary>
        /// Twitter Search API へのリクエスト結果をパースしてリストにして返す
        /// </summary>
        /// <param name="json">Twitter Search からの戻り</param>
        /// <param name="list">検索結果一覧</param>
        public static void JsonParseSearchResult(JsonObject json, List<SearchResult> list)
        {
            // Adds one SearchResult per element of the "results" array. A null json adds nothing;
            // an element that fails to parse is skipped and its message kept in ErrorMessage.
            if (json != null)
            {
                SearchResult result;

                foreach (JsonObject resultJson in json["results"].Values)
                {
                    try
                    {
                        result = JsonParseResult(resultJson);
                        list.Add(result);
                    }
                    catch (Exception e)
                    {
                        _error_message = e.Message;
                    }
                }
            }
        }

        /// <summary>
        /// Twitter Search API へのリクエスト結果をパースしてSearchResult構造体にして返す
        /// </summary>
        /// <param name="json">Twitter Search からの戻り</param>
        public static SearchResult JsonParseResult(JsonObject json)
        {
            // Builds a SearchResult from one search result. Unlike timeline statuses, search
            // results carry the author as from_user and the image URL at the top level.
            SearchResult result = default(SearchResult);
            result.status_id = 0;
            result.id = (string)json["id_str"];
            // The numeric status id is parsed from the string form id_str; invalid text throws and
            // the result is skipped by the caller.
            result.status_id = long.Parse(result.id);
            // Search dates come in a different layout from timeline dates: day name, comma, day of
            // month without padding, month name, year, time and offset. Parsing uses the invariant
            // culture, and the result is converted to UTC.
            string[] format = { "ddd, d MMM yyyy HH':'mm':'ss zzz" };
            string published = (string)json["created_at"];
            DateTime date = DateTime.ParseExact(published, format, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
            result.published = date.ToUniversalTime();

            result.image = (string)json["profile_image_url"];
            // Entities are decoded with &amp; last, then every '&' is doubled and the wave dash is
            // swapped for the fullwidth tilde, just as for timeline text.
            result.title = ((string)json["text"]).Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&amp;", "&").Replace("&", "&&").Replace("〜", "～");
            result.twitter_geo = (string)json["geo"];
            // The source is decoded the same way but its '&' characters are not doubled.
            result.twitter_source = ((string)json["source"]).Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&amp;", "&");
            result.twitter_lang = (string)json["iso_language_code"];
            // Both author fields hold the from_user value.
            result.author_name = (string)json["from_user"];
            result.screen_name = (string)json["from_user"];
            return result;
        }

        /// <summary>
        /// Parses a page of lists, adds lists not seen before to listslist, registers each owner in
        /// userlist, and returns every list id in response order. The paging cursors are updated
        /// from this response.
        /// </summary>
        public static List<long> JsonParseLists(JsonObject json, Dictionary<long, TwitterList> listslist, Dictionary<long, TwitterUser> userlist)
        {
            List<long> result = new List<long>();
            // The cursors are cleared first, so a response that fails before they are read leaves
            // them empty and not stale.
            next_cursor = "";
            previous_cursor = "";
            try
            {
                next_cursor = (string)json["next_cursor_str"];
                previous_cursor = (string)json["previous_cursor_str"];
                foreach (JsonObject listJson in json["lists"].Values)
                {
                    TwitterList list;
                    try
                    {
                        list = JsonParseList(listJson, userlist);
                        // A list already stored is kept as it is; its id is still added to the
                        // result.
                        if (!listslist.ContainsKey(list.Id))
                        {
                            listslist.Add(list.Id, list);
                        }
                        result.Add(list.Id);
                    }
                    catch (Exception e)
                    {
                        _error_message = e.Message;
                    }
                }
            }
            catch (Exception e)
            {
                // A failure outside the per-list loop, such as a missing "lists" key, keeps the
                // ids collected so far and records the message.
                _error_message = e.Message;
            }
            return result;
        }

        /// <summary>
        /// Builds a TwitterList from one list object. Counts are kept as strings. The owner is
        /// merged into userlist first, so the lookup by UserId below finds it.
        /// </summary>
        public static TwitterList JsonParseList(JsonObject json, Dictionary<long, TwitterUser> userlist)
        {
            TwitterList list = default(TwitterList);
            list.Id = long.Parse((string)json["id_str"]);
            list.Name = (string)json["name"];
            list.FullName = (string)json["full_name"];
            list.Slug = (string)json["slug"];
            list.Description = (string)json["description"];
            list.SubscriberCount = (string)json["subscriber_count"];
            list.MemberCount = (string)json["member_count"];
            list.Uri = (string)json["uri"];
            list.Mode = (string)json["mode"];
            list.UserId = JsonParseUserAddList(json["user"], userlist);
            list.User = userlist[list.UserId];
            return list;
        }

        /// <summary>
        /// Reads users from a cursored object with a "users" array or from a bare array, adds new
        /// users to userlist and returns all ids in order. The cursors are updated only when
        /// present, so a bare array leaves them as they were.
        /// </summary>
        public static List<long> JsonParseUsers(JsonObject json, Dictionary<long, TwitterUser> userlist)
        {
            List<long> result = new List<long>();
            try
            {
                if (json != null)
                {
                    // Unlike JsonParseLists, missing cursor fields leave the previous cursor
                    // values unchanged.
                    if (json.IsDefined("next_cursor_str"))
                    {
                        next_cursor = (string)json["next_cursor_str"];
                    }
                    if (json.IsDefined("previous_cursor_str"))
                    {
                        previous_cursor = (string)json["previous_cursor_str"];
                    }
                    JsonObject usersJson;
                    // The cursored response wraps the users in "users"; otherwise the object
                    // itself is treated as the array.
                    if (json.IsDefined("users"))
                    {
                        usersJson = json["users"];
                    }
                    else
                    {
                        usersJson = json;
                    }
                    foreach (JsonObject uJson in usersJson.Values)
                    {
                        try
                        {
                            TwitterUser user = JsonParseUser(uJson, userlist);
                            // A user already in userlist is not replaced by the newly parsed copy.
                            if (!userlist.ContainsKey(user.Id))
                            {
                                userlist.Add(user.Id, user);
                            }
                            result.Add(user.Id);
                        }
                        catch (Exception e)
                        {
                            _error_message = e.Message;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _error_message = e.Message;
            }
            return result;
        }

        /// <summary>
        /// Merges a user into the shared Users cache and returns the user's id.
        /// </summary>
        private static long JsonParseUserAddList(JsonObject json)
        {
            return JsonParseUserAddList(json, Users);
        }

        /// <summary>
        /// Merges one user into users and returns the id. A new user is added. A stored user not
        /// yet marked Updated is replaced by the new parse, which is then marked Updated. A stored
        /// user already marked Updated is kept.
        /// </summary>
        private static long JsonParseUserAddList(JsonObject json, Dictionary<long, TwitterUser> users)
        {
            TwitterUser user = JsonParseUser(json, users);
            if (!users.ContainsKey(user.Id))
            {
                users.Add(user.Id, user);
            }
            else
            {
                // So a user seen twice has the first stored copy replaced once; later copies leave
                // the Updated entry alone.
                if (!users[user.Id].Updated)
                {
                    users[user.Id] = user;
                    user.Updated = true;
                }
                else
                {
                    user = users[user.Id];
                }
            }
            return user.Id;

        }

        /// <summary>
        /// Builds a TwitterUser from JSON, or returns the stored one when it is already marked
        /// Updated. Optional fields are read only when present, numeric values are kept as strings,
        /// and a missing id_str or a required field throws to the caller.
        /// </summary>
        public static TwitterUser JsonParseUser(JsonObject json, Dictionary<long, TwitterUser> userslist)
        {
            long userid = 0;

            TwitterUser user;

            userid = long.Parse((string)json["id_str"]);
            // The early return skips parsing and icon loading for users already refreshed.
            if (userslist.ContainsKey(userid) && userslist[userid].Updated == true)
            {
                return userslist[userid];
            }

            user = new TwitterUser();

            user.Id = userid;
            // Called after Id is set and before the other fields are filled.
            user.LoadIconImage();
            user.Name = (string)json["name"];
            user.ScreenName = (string)json["screen_name"];
            if (json.IsDefined("location"))
            {
                user.Location = (string)json["location"];

            }
            if (json.IsDefined("description"))
            {
                user.Description = (string)json["description"];
            }
            if (json.IsDefined("profile_image_url"))
            {
                user.ProfileImageUrl = (string)json["profile_image_url"];
            }
            if (json.IsDefined("url"))
            {
                user.Url = (string)json["url"];
            }
            // protected, created_at, listed_count and utc_offset are read without a presence
            // check, unlike the fields around them.
            user.Protected = (string)json["protected"];
            if (json.IsDefined("followers_count"))
            {
                user.FollowersCount = (string)json["followers_count"];
            }
            if (json.IsDefined("friends_count"))
            {
                user.FriendsCount = (string)json["friends_count"];
            }
            user.CreatedAt = (string)json["created_at"];
            if (json.IsDefined("favourites_count"))
            {
                user.FavouritesCount = (string)json["favourites_count"];
            }
            user.ListedCount = (string)json["listed_count"];
            user.UtcOffset = (string)json["utc_offset"];
            if (json.IsDefined("time_zone"))
            {
                user.TimeZone = (string)json["time_zone"];
            }
            if (json.IsDefined("statuses_count"))
            {
                user.StatusesCount = (string)json["statuses_count"];
            }
            if (json.IsDefined("notifications"))
            {
                user.Notifications = (string)json["notifications"];
            }
            if (json.IsDefined("following"))
            {
                user.Following = (string)json["following"];
            }
            if (user.Status != null)
            {
                user.StatusId = user.Status.Id;
            }


            return user;
        }

        

        /// <summary>
        /// Parses a JSON array of statuses into list and returns the id of every status that
        /// parsed, including those already present. Null results, from filtered statuses, retweets
        /// without a user or parse errors, are skipped. A failing element is skipped and its
        /// message recorded.
        /// </summary>
        public static List<long> JsonParseStatuses(JsonObject json, Dictionary<long, TwitterStatus> list, Dictionary<long, TwitterUser> users)
        {
            List<long> result = new List<long>();

            try
            {

                if (json != null)
                {
                    foreach (JsonObject sJson in json.Values)
                    {
                        try
                        {

                            TwitterStatus status = JsonParseStatus(sJson, users);
                            if (status != null)
                            {
                                if (list.ContainsKey(status.Id))
                                {
                                    // An existing entry is replaced only while _updateflag is
                                    // true; otherwise the first stored copy wins.
                                    if (_updateflag == true)
                                    {
                                        list[status.Id] = status;
                                    }
                                }
                                else
                                {
                                    list.Add(status.Id, status);
                                }
                                // Ids of statuses already in list are still returned, so the
                                // result follows response order even for duplicates.
                                result.Add(status.Id);
                            }
                        }
                        catch (Exception e)
                        {
                            _error_message = e.Message;
                        }


                    }
                }
            }
            catch (Exception e)
            {
                _error_message = e.Message;
            }
            return result;
        }

        /// <summary>
        /// Uses the shared Users cache for the author and recipient.
        /// </summary>
        public static TwitterStatus JsonParseStatus(JsonObject json)
        {
            return JsonParseStatus(json, Users);
        }

        /// <summary>
        /// Uses the shared Users cache for every status's author.
        /// </summary>
        public static List<long> JsonParseStatuses(JsonObject json, Dictionary<long, TwitterStatus> list)
        {
            return JsonParseStatuses(json, list, Users);
        }

        /// <summary>
        /// Builds a TwitterStatus from a timeline, mention or direct-message object, merging its
        /// author and recipient into users. Returns null when the status matches the text filter,
        /// when it has a retweet but no user, or when parsing throws; the exception message goes to
        /// ErrorMessage.
        /// </summary>
        public static TwitterStatus JsonParseStatus(JsonObject json, Dictionary<long, TwitterUser> users)
        {
            try
            {

                TwitterStatus status = new TwitterStatus();

                bool filterStatus = false;

                // Timeline dates use the layout "day-name month day time offset year". They are
                // parsed with the invariant culture and stored as UTC, which RelativeTime expects.
                string[] format = { "ddd MMM dd HH':'mm':'ss zzzz yyyy" };
                string published = (string)json["created_at"];
                DateTime date = DateTime.ParseExact(published, format, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
                status.CreateAt = date.ToUniversalTime();
                status.Id = long.Parse((string)json["id_str"]);
                // An object with a retweeted_status but no user yields null; a nested retweet
                // reached from its parent has its own user and is parsed below.
                if (json.IsDefined("retweeted_status") && !json.IsDefined("user"))
                {
                    return null;
                }

                string text = "";
                if (json.IsDefined("text"))
                {
                    text = (string)json["text"];
                }
                // The filter is tested against the raw text, before HTML entities are decoded, and
                // only when filtering is on and at least one filter string exists.
                if (Conf.TweetFiltering && Conf.FilterString.Count > 0)
                {
                    if (Conf.FilterRegex.Match(text).Success)
                    {
                        filterStatus = true;
                    }
                }


                // Decoding replaces &lt;, &gt; and &quot; before &amp;, so "&amp;lt;" ends as the
                // literal text "&lt;" and not as "<". After decoding, every '&' is doubled, so "A
                // &amp; B" becomes "A && B". The wave dash "〜" is then swapped for the fullwidth
                // tilde "～".
                status.Text = text.Replace("&lt;", "<")
                            .Replace("&gt;", ">")
                            .Replace("&quot;", "\"")
                            .Replace("&amp;", "&")
                            .Replace("&", "&&")
                            .Replace("〜", "～");
                if (json.IsDefined("source"))
                {
                    status.Source = (string)json["source"];
                }
                if (json.IsDefined("in_reply_to_status_id"))
                {
                    status.InReplyToStatusId = (string)json["in_reply_to_status_id"];
                }
                if (json.IsDefined("in_reply_to_user_id"))
                {
                    status.InReplyToUserId = (string)json["in_reply_to_user_id"];
                }
                if (json.IsDefined("truncated"))
                {
                    status.Truncated = (string)json["truncated"];
                }
                if (json.IsDefined("favorited"))
                {
                    status.Favorited = (string)json["favorited"];
                }
                if (json.IsDefined("in_reply_to_screen_name"))
                {

                    status.InreplyToScreenName = (string)json["in_reply_to_screen_name"];

                }
                if (json.IsDefined("retweeted_status"))
                {
                    // The retweeted original is parsed by the same method into the same users
                    // cache; it can be null if it matches the filter or fails to parse.
                    status.ReTweeted = JsonParseStatus(json["retweeted_status"],users);

                }

                // Timeline items name their author in "user", direct messages in "sender"; either
                // becomes the status user.
                JsonObject userjson = null;
                if (json.IsDefined("user"))
                {
                    userjson = json["user"];
                }
                else if (json.IsDefined("sender"))
                {
                    userjson = json["sender"];
                }
                if (userjson != null)
                {
                    status.UserId = JsonParseUserAddList(userjson,users);
                    status.User = users[status.UserId];
                }
                // Only direct messages have a recipient; it is merged into users like the sender.
                if (json.IsDefined("recipient"))
                {
                    status.RecipientId = JsonParseUserAddList(json["recipient"],users);
                    status.Recipient = users[status.RecipientId];
                }
                // The tag is built only when geo is present, not JSON null, and has coordinates;
                // the result is "first,second" in the service's order.
                if (json.IsDefined("geo") && json["geo"].Type != JsonObjectType.Null &&json["geo"].IsDefined("coordinates"))
                {
                    status.GeoTag = string.Format("{0},{1}", (string)json["geo"]["coordinates"][0], (string)json["geo"]["coordinates"][1]);
                }

                //  ■エンティティ情報を読み込んでURLリンクを挿入する。

                //  URLエンティティ
                if (json.IsDefined("entities"))
                {
                    // The entity dictionaries are created inside each loop, so an empty array
                    // leaves the matching dictionary null. The Start and End indices come from the
                    // service unchanged, while Text above has been rewritten.
                    foreach (JsonObject ecJson in json["entities"]["urls"].Values)
                    {
                        if (status.EntitiesUrls == null)
                        {
                            status.EntitiesUrls = new Dictionary<string, EntitiesUrl>();
                        }

                        try
                        {
                            int start = (int)ecJson["indices"][0];
                            int end = (int)ecJson["indices"][1];
                            string url = (string)ecJson["url"];
                            string expanded_url = (string)ecJson["expanded_url"];

                            // URLs are keyed by their short form; a URL that repeats keeps only
                            // its first position.
                            if (!status.EntitiesUrls.ContainsKey(url))
                            {
                                status.EntitiesUrls.Add(
                                    url,
                                    new EntitiesUrl
                                    {
                                        Start = start,
                                        End = end,
                                        Url = url,
                                        ExpandedUrl = expanded_url,
                                    });
                            }
                        }
                        catch
                        { }
                    }

                    // usereMentionエンティティ
                    foreach (JsonObject ecJson in json["entities"]["user_mentions"].Values)
                    {
                        if (status.EntitiesUserMentions == null)
                        {
                            status.EntitiesUserMentions = new Dictionary<string, EntitiesUserMention>();
                        }

                        try
                        {

                            int start = (int)ecJson["indices"][0];
                            int end = (int)ecJson["indices"][1];
                            string id = (string)ecJson["id_str"];
                            string name = (string)ecJson["name"];
                            string screen_name = (string)ecJson["screen_name"];


                            // Mentions are keyed by screen name, so a user mentioned twice keeps
                            // only the first position; a bad entry is skipped silently.
                            if (!status.EntitiesUserMentions.ContainsKey(screen_name))
                            {
                                status.EntitiesUserMentions.Add(
                                    screen_name,
                                    new EntitiesUserMention
                                    {
                                        Start = start,
                                        End = end,
                                        Id = id,
                                        Name = name,
                                        ScreenName = screen_name,
                                    });
                            }
                        }
                        catch
                        {

                        }
                    }

                    // HashTagエンティティ
                    foreach (JsonObject ecJson in json["entities"]["hashtags"].Values)
                    {
                        if (status.EntitiesHashTags == null)
                        {
                            status.EntitiesHashTags = new Dictionary<string, EntitiesHashTag>();
                        }

                        try
                        {

                            int start = (int)ecJson["indices"][0];
                            int end = (int)ecJson["indices"][1];
                            string str = (string)ecJson["text"];

                            // Hashtags are keyed by their text, so repeats keep only the first
                            // position.
                            if (!status.EntitiesHashTags.ContainsKey(str))
                            {

                                status.EntitiesHashTags.Add(str, new EntitiesHashTag
                                    {
                                        Start = start,
                                        End = end,
                                        Text = str,
                                    });
                            }


                        }
                        catch
                        {

                        }
                    }

                    // Media
                    if (json["entities"].IsDefined("media"))
                    {
                        // Only media of type "photo" are kept. They go into EntitiesUrls with
                        // media_url as the expanded address, so they render like links, and a
                        // photo whose short URL is already present is skipped.
                        foreach (JsonObject ecJson in json["entities"]["media"].Values)
                        {
                            if ((string)ecJson["type"] == "photo")
                            {
                                if (status.EntitiesUrls == null)
                                {
                                    status.EntitiesUrls = new Dictionary<string, EntitiesUrl>();
                                }

                                try
                                {
                                    int start = (int)ecJson["indices"][0];
                                    int end = (int)ecJson["indices"][1];
                                    string url = (string)ecJson["url"];
                                    string expanded_url = (string)ecJson["media_url"];

                                    if (!status.EntitiesUrls.ContainsKey(url))
                                    {
                                        status.EntitiesUrls.Add(
                                            url,
                                            new EntitiesUrl
                                            {
                                                Start = start,
                                                End = end,
                                                Url = url,
                                                ExpandedUrl = expanded_url,
                                            });
                                    }
                                }
                                catch
                                { }

                            }
                        }
                    }

                }


                // Takes the link target and the link text from a source anchor whose attributes
                // are href or rel. The Singleline option lets the link text span line breaks.
                Match mc = Regex.Match(status.Source, "<a( href=\"(?<href>[^\"]*)\"| rel=\"[^\"]*\")+>(?<client>.+)</a>", RegexOptions.Singleline);
                string client = "";
                string clientUrl = "";
                if (mc.Success)
                {
                    try
                    {
                        client = mc.Groups["client"].Value;
                        clientUrl = mc.Groups["href"].Value;
                        status.ClientName = client;
                        status.ClientUrl = clientUrl;
                    }
                    catch
                    {
                    }
                }
                else
                {
                    // When the source is not such an anchor, the whole source string is used as
                    // the client name and ClientUrl is left unset.
                    status.ClientName = status.Source;
                }

                // Reply statuses get a footer from the localized IN_REPLY_TO format with the
                // screen name filled in.
                if (!string.IsNullOrEmpty(status.InreplyToScreenName))
                {
                    status.Footer = string.Format(Language.GetString("Word", "IN_REPLY_TO"), status.InreplyToScreenName);
                }

                // Filtered statuses are fully parsed and their users merged before null is
                // returned.
                if (filterStatus)
                {
                    return null;
                }
                else
                {
                    return status;
                }
            }
            catch (Exception e)
            {
                _error_message = e.Message;
            }
            return null;
        }

        /// <summary>
        /// Returns true when the local host name resolves to at least one non-loopback address, and
        /// false when it does not or the lookup throws. No remote host is contacted.
        /// </summary>
        public static bool Connected()
        {
            bool result = false;
            try
            {
                string host = System.Net.Dns.GetHostName();
                System.Net.IPHostEntry ips = System.Net.Dns.GetHostEntry(host);
                for (int i = 0; i < ips.AddressList.Length; i++)
                {
                    System.Net.IPAddress ip = ips.AddressList[i];
                    // The loop stops at the first non-loopback address, so a machine with both
                    // kinds still counts as connected.
                    result = !System.Net.IPAddress.IsLoopback(ip);
                    if (result == true)
                    {
                        break;
                    }
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Turns a UTC time into localized "time ago" text: fixed steps up to 45 seconds, then
        /// minutes under an hour, hours under a day and days after that. A time in the future gives
        /// a negative difference and falls into the first step.
        /// </summary>
        public static string RelativeTime(DateTime dt)
        {
            string description = "";

            // dt must be UTC, since it is compared with DateTime.UtcNow; parsed statuses store
            // UTC.
            double deltaT = (DateTime.UtcNow - dt).TotalSeconds;

            int number = 0;
            if (deltaT <= 10)
            {
                description = Language.GetString("Time", "10SEC_AGO");
            }
            else if (deltaT <= 20)
            {
                description = Language.GetString("Time", "20SEC_AGO");
            }
            else if (deltaT <= 30)
            {
                description = Language.GetString("Time", "30SEC_AGO");
            }
            else if (deltaT <= 45)
            {
                // From 31 through 45 seconds, and from 46 seconds when the rounded minutes come to
                // 1, the "about a minute" text is used.
                description = Language.GetString("Time", "L1MIN_AGO");
            }
            else if (deltaT < 60 * 60)
            {
                // Math.Round rounds halves to even: 90 seconds gives 1.5, rounded to 2 minutes,
                // while 150 seconds gives 2.5, also rounded to 2 minutes.
                number = (int)Math.Round(deltaT / 60, 0);
                if (number <= 1)
                {
                    description = Language.GetString("Time", "L1MIN_AGO");
                }
                else
                {
                    description = string.Format(Language.GetString("Time", "NMIN_AGO"), number);
                }
            }
            else if (deltaT < 24 * 60 * 60)
            {
                // Hours are rounded the same way: 5400 seconds is 1.5 hours and shows as 2 hours;
                // under 5400 seconds it shows as 1 hour.
                number = (int)Math.Round(deltaT / (60 * 60), 0);
                if (number <= 1)
                {
                    description = Language.GetString("Time", "1HOUR_AGO");
                }
                else
                {
                    description = string.Format(Language.GetString("Time", "NHOUR_AGO"), number);
                }
            }
            else
            {
                // Days use the same rounding: 36 hours is 1.5 days and shows as 2 days.
                number = (int)Math.Round(deltaT / (24 * 60 * 60));
                if (number <= 1)
                {
                    description = Language.GetString("Time", "1DAY_AGO");
                }
                else
                {
                    description = string.Format(Language.GetString("Time", "NDAY_AGO"), number);
                }
            }
            return description;
        }

        /// <summary>
        /// Certificate policy set process-wide by TwitterAPI for https URLs; its answer decides
        /// whether the server certificate is accepted.
        /// </summary>
        public class MyPolicy : ICertificatePolicy
        {
            public bool CheckValidationResult(ServicePoint srvPoint, System.Security.Cryptography.X509Certificates.X509Certificate certificate, WebRequest request, int certificateProblem)
            {
                // Only a certificate with no reported problem is accepted; any non-zero problem
                // code rejects it and the request fails.
                if (certificateProblem == 0 //Success
                    )
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

    }
}
