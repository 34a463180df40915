/*
 * Runs one HTTP GET or POST asynchronously and streams the response body into a caller-supplied
 * MemoryStream, reporting progress through optional callbacks. BeginDownload builds the request
 * from Url, Method and PostParameters, writes any POST body synchronously, then starts
 * BeginGetResponse. responseCallback records the headers and starts a chain of 8192-byte reads in
 * readCallback, each of which starts the next until a zero-byte read ends the body. Cancel and
 * IsCompleted are shared by these callbacks and by Abort, which can run on another thread and
 * stops the chain.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Threading;
using System.Collections.Generic;
using System.Web;

namespace dive
{
    class AsyncWebRequest
    {
        /// <summary>
        /// One buffer of this size is reused for every read, so the body arrives in chunks of at
        /// most 8192 bytes, followed by a final zero-byte read.
        /// </summary>
        private const int DataReadBufferSize = 8192;
        /// <summary>
        /// Callbacks take no arguments, so the caller reads the outcome from this object's
        /// properties; they may run on a thread-pool thread.
        /// </summary>
        public delegate void Callback();
        #region Public Parameters
        /// <summary>
        /// Holds the request headers until EndGetResponse succeeds and the response headers after
        /// that, so after a failed response it still holds the request's; null before
        /// responseCallback runs.
        /// </summary>
        public WebHeaderCollection ResponseHeaders;
        //setter getter...
        public string Method { get ; set ; }
        public string Url { get ; set; }
        private Dictionary<string, string> _postParam;
        /// <summary>
        /// Sent as the form body for POST and as a query string for any other method; null is
        /// allowed and means no parameters.
        /// </summary>
        public Dictionary<string, string> PostParameters { get { return _postParam; } set { _postParam = value; } }
        /// <summary>
        /// Seconds; 0 or less keeps the request's default timeout and registers no abort timer.
        /// </summary>
        public int ConnectionTimeoutSec { get; set; }
        public string ProxyAddress { get; set; }
        public string Authorization { get; set; }
        public int ContentLength { get; set; }
        /// <summary>
        /// Not created here: the caller must assign it before the first chunk arrives, or that read
        /// fails with an error.
        /// </summary>
        public MemoryStream DataStream { get; set; }

        public Callback ResponseFunction { get; set; }
        public Callback ReadingFunction { get; set; }
        public Callback CompleteFunction { get; set; }
        public Callback ErrorFunction { get; set;}
        public int ErrorNumber { get; private set; }
        /// <summary>
        /// The POST-body errors append to it; responseCallback clears it on entry, and its errors,
        /// like readCallback's, replace it.
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// On the error paths it becomes true only after ErrorFunction returns, so it is still
        /// false inside that callback; Abort sets it at once.
        /// </summary>
        public bool IsCompleted { get; private set; }
        public bool Cancel { get; private set; }

        /// <summary>
        /// Number of chunks between ReadingFunction calls; the default of 1 calls it after every
        /// read.
        /// </summary>
        public int CallReadingFunctionCount { get; set; }

        private int _callReadingFunctionCounter;
        #endregion
        #region Private Parameters
        /// <summary>
        /// Lets Abort reach the HttpWebRequest through AsyncState; it stays null if BeginDownload
        /// failed before BeginGetResponse, and then Abort only clears the callbacks and sets the
        /// flags.
        /// </summary>
        private IAsyncResult iAsyncResult;
        private byte[] bufferData;
        #endregion
        //static members
        private static int _connectionTimeoutSec = 0;
        /// <summary>
        /// Static defaults that the constructor copies into ConnectionTimeoutSec and ProxyAddress.
        /// </summary>
        private static string _proxyAddress="";
        //constructors
        #region Constructor
        /// <summary>
        /// create default params
        /// </summary>
        public AsyncWebRequest()
        {
            IsCompleted = false;
            this.Method = "GET";
            this.ConnectionTimeoutSec = _connectionTimeoutSec;
            this.ProxyAddress = _proxyAddress;
            this.PostParameters = new Dictionary<string, string>();
            this.CallReadingFunctionCount = 1;
            this.ResponseHeaders = null;
            this.ErrorMessage = "";
        }
        /// <summary>
        /// create specific seting requesting
        /// </summary>
        /// <param name="method">HTTP Method: GET or POST</param>
        /// <param name="url">root url</param>
        /// <param name="param">parameters</param>
        public AsyncWebRequest(string method, string url, Dictionary<string, string> param) : this()
        {
            Method = method;
            Url = url;
            PostParameters = param;
        }
        #endregion
        #region Set Parameters Function
        //Setter Functions
        //call SetXXX not XXX = ...
        public void SetPostParameters(Dictionary<string, string> param){
            PostParameters = param;
        }
        public void AddParameter(string key, string value)
        {
            // Creates the dictionary if null was assigned, and overwrites an existing key where
            // Dictionary.Add would throw.
            if (PostParameters == null) PostParameters = new Dictionary<string, string>();
            if (PostParameters.ContainsKey(key))
                PostParameters[key] = value;
            else
                PostParameters.Add(key, value);
        }
        public void SetConnectionTimeoutSec(int value)
        {
            // Changes only the static default, so this instance keeps its ConnectionTimeoutSec and
            // only instances constructed later get the new value; SetProxyAddress works the same
            // way.
            _connectionTimeoutSec = value;
        }
        public void SetProxyAddress(string value)
        {
            _proxyAddress = value;
        }
        #endregion
        #region Loading Function
        /// <summary>
        /// Returns once BeginGetResponse is started, but a POST body is written synchronously
        /// first, so the caller waits for that upload; a failed upload reports the error and never
        /// starts the response.
        /// </summary>
        public void BeginDownload()
        {
            //workaround,re-connecting
            if (Conf.ExtRetryProcessForMobile) ClearAccess();

            //include parameters if Method != "POST"
            string finalUrl;
            string paramStr = "";
            finalUrl = this.Url;
            if (this.PostParameters != null && this.PostParameters.Count > 0)
            {
                paramStr = JoinParameters(PostParameters);
            }
            // With GET and {"q":"a b"}, the URL becomes Url + "?q=a+b".
            if (this.Method != "POST" && this.PostParameters != null && this.PostParameters.Count > 0)
                finalUrl = string.Format("{0}?{1}", finalUrl, paramStr);
            //create HttpWebRequest
            HttpWebRequest request = WebRequest.Create(finalUrl) as HttpWebRequest;
            request.Method = Method;
            //set timeout value
            if (this.ConnectionTimeoutSec > 0)
            {
                // HttpWebRequest.Timeout is in milliseconds, so 30 seconds becomes 30000.
                request.Timeout = this.ConnectionTimeoutSec * 1000;
            }
            //set proxy
            if (!string.IsNullOrEmpty(this.ProxyAddress))
            {
                request.Proxy = new WebProxy(this.ProxyAddress);
            }
            //set Authorization
            if (!string.IsNullOrEmpty(this.Authorization))
            {
                request.Headers["Authorization"] = Authorization;
            }
            //expect
            ServicePointManager.FindServicePoint(finalUrl, request.Proxy).Expect100Continue = false;
            //if request method is POST
            if (Method == "POST")
            {
                // ASCII is enough for the URL-encoded values; Encoding.ASCII writes '?' for any
                // non-ASCII character, such as one in an unencoded key.
                byte[] paramData = Encoding.ASCII.GetBytes(paramStr);
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = paramData.Length;
                if (paramData.Length > 0)
                {
                    try
                    {
                        using (Stream requestStream = request.GetRequestStream())
                        {
                            requestStream.Write(paramData, 0, paramData.Length);
                            requestStream.Close();
                        }
                    }
                    catch (WebException e)
                    {
                        // A WebException that carries a response records that response's Status
                        // header, otherwise the exception text, and the response is closed to
                        // release its connection.
                        if (e.Response != null) ErrorMessage += e.Response.Headers["Status"] + "\n";
                        else ErrorMessage += e.Message + "\n";
                        if (e.Response != null) e.Response.Close();
                        if (ErrorFunction != null) ErrorFunction();
                        Cancel = true;
                        IsCompleted = true;
                        return;
                    }
                    catch (ObjectDisposedException e)
                    {
                        ErrorMessage += e.Message + "\n";
                        if (ErrorFunction != null) ErrorFunction();
                        Cancel = true;
                        IsCompleted = true;
                        return;
                    }
                    catch (Exception e)
                    {
                        ErrorMessage += e.Message + "\n";
                        if (ErrorFunction != null) ErrorFunction();
                        Cancel = true;
                        IsCompleted = true;
                        return;
                    }
                }
            }
            // The request is passed as state so that responseCallback, and Abort through
            // iAsyncResult, can recover it.
            iAsyncResult = request.BeginGetResponse(new AsyncCallback(responseCallback), request);
            // Timeout covers only synchronous calls, so a response that doesn't arrive in time
            // aborts the request, and responseCallback reports the error.
            if (this.ConnectionTimeoutSec > 0)
            {
                ThreadPool.RegisterWaitForSingleObject(iAsyncResult.AsyncWaitHandle,
                    delegate(object state, bool timedOut) { if (timedOut) request.Abort(); },
                    null, request.Timeout, true);
            }
        }
        /// <summary>
        /// Ends the response, starts the first read and only then calls ResponseFunction, so
        /// readCallback may already be running when ResponseFunction runs.
        /// </summary>
        private void responseCallback(IAsyncResult ar)
        {
            this.ErrorMessage = "";
            HttpWebRequest request = ar.AsyncState as HttpWebRequest;
            ResponseHeaders = request.Headers;
            try
            {
                HttpWebResponse response = request.EndGetResponse(ar) as HttpWebResponse;
                ResponseHeaders = response.Headers;
                //Header情報更新
                try
                {
                    // A missing or non-numeric header makes int.Parse throw, and the exception is
                    // swallowed: the Twitter class keeps its old values, and if only the second
                    // header fails, the limit alone is updated.
                    Twitter.RateLimitLimit = int.Parse(response.Headers["X-RateLimit-Limit"]);
                    Twitter.RateLimitRemaining = int.Parse(response.Headers["X-RateLimit-Remaining"]);
                }
                catch { }
                // HttpWebResponse.ContentLength is -1 when the server sends no Content-Length, and
                // the cast keeps -1.
                this.ContentLength = (int)response.ContentLength;  //"Content-Length"
                Stream responseStream = response.GetResponseStream();
                bufferData = new byte[DataReadBufferSize];
                responseStream.BeginRead(bufferData, 0, bufferData.Length,
                    new AsyncCallback(readCallback), responseStream);
                // After Abort, Cancel is set and ResponseFunction is null, so nothing is called;
                // the read already started sees Cancel and closes the stream.
                if (Cancel) return;
                if (ResponseFunction != null) ResponseFunction();
            }
            catch (WebException e)
            {
                ErrorMessage = e.Message;
                // The error response holds a connection until it is closed.
                if (e.Response != null) e.Response.Close();
                if (ErrorFunction != null)
                {
                    ErrorFunction();
                }
                Cancel = true;
                IsCompleted = true;
            }
            catch (Exception e)
            {
                // Other failures, such as those from GetResponseStream or BeginRead, have no
                // response to close.
                ErrorMessage = e.Message;
                if (ErrorFunction != null)
                {
                    ErrorFunction();
                }
                Cancel = true;
                IsCompleted = true;
            }
        }
        /// <summary>
        /// Each call ends one read and, if data came, starts the next, so only one read is
        /// outstanding and bufferData is never filled by two reads at once.
        /// </summary>
        private void readCallback(IAsyncResult ar)
        {
            // Cancel is checked before and after EndRead, so after Abort no more data is written
            // and no callback runs; the response stream is closed, which frees the connection.
            Stream responseStream = ar.AsyncState as Stream;
            if (Cancel) { if (responseStream != null) responseStream.Close(); return; }
            try
            {
                if (responseStream == null) return;
                int readBytes = responseStream.EndRead(ar);
                if (Cancel) { responseStream.Close(); return; }
                if (readBytes > 0)
                {
                    // A null DataStream throws here, and the catch below reports it as an error.
                    DataStream.Write(bufferData, 0, readBytes);
                    responseStream.BeginRead(bufferData, 0, bufferData.Length,
                        new AsyncCallback(readCallback), responseStream);
                }
                else
                {
                    responseStream.Close();
                    // Rewound so the caller reads the body from position 0.
                    DataStream.Seek(0, SeekOrigin.Begin);
                    if (CompleteFunction!= null)
                    {
                        CompleteFunction();
                    }
                    // This is set only after CompleteFunction returns, so IsCompleted is still
                    // false inside that callback.
                    IsCompleted = true;
                }
                // Runs after every CallReadingFunctionCount-th chunk, counting the final zero-byte
                // read. The count must be nonzero. Zero throws DivideByZeroException, which the
                // catch below turns into an error. With a count of 3, a counter of 0 calls the
                // function and then becomes 1.
                if (_callReadingFunctionCounter % CallReadingFunctionCount == 0
                    && ReadingFunction != null)
                {
                    ReadingFunction();
                }
                _callReadingFunctionCounter = (_callReadingFunctionCounter + 1) % CallReadingFunctionCount;
            }
            catch (Exception e)
            {
                // Closing the stream ends the chain, so no further BeginRead is issued after an
                // error.
                ErrorMessage = e.Message;
                if (responseStream != null) responseStream.Close();
                if (ErrorFunction != null)
                {
                    ErrorFunction();
                }
                Cancel = true;
                IsCompleted = true;
            }
        }

        #endregion
        #region Util Function
        /// <summary>
        /// Clears the callbacks, sets the flags and aborts the HTTP request, which frees its
        /// connection. Pending callbacks see Cancel and return without touching DataStream.
        /// </summary>
        public void Abort()
        {
            ResponseFunction = null;
            ReadingFunction = null;
            CompleteFunction = null;
            ErrorFunction = null;
            Cancel = true;
            IsCompleted = true;
            // Aborting makes a pending EndGetResponse throw into responseCallback's error path,
            // where ErrorFunction is now null, so no callback fires.
            if (iAsyncResult != null) (iAsyncResult.AsyncState as HttpWebRequest).Abort();
        }

        /// <summary>
        /// Only the values are URL-encoded. The pairs are sorted as whole strings and joined with
        /// '&amp;', so {"b":"x y","a":"1"} gives "a=1&amp;b=x+y" in any dictionary order. Null or
        /// empty input gives an empty string.
        /// </summary>
        public static string JoinParameters(Dictionary<string, string> param)
        {
            if (param == null || param.Count == 0) return "";
            List<string> pairs = new List<string>();
            foreach (string key in param.Keys)
            {
                pairs.Add(string.Format("{0}={1}", key, HttpUtility.UrlEncode(param[key])));
            }
            pairs.Sort();
            return string.Join("&", pairs.ToArray());
        }
        #endregion
        #region //Added work around connection reset for mobile devices
        /// <summary>
        /// Makes a blocking GET to a local address with a 10 ms timeout, reads and discards any
        /// body and swallows every exception, so it never fails BeginDownload, but it runs before
        /// each request when the flag is set.
        /// </summary>
        public void ClearAccess()
        {
            WebRequest wr = WebRequest.Create(@"http://localhost/zzz");
            wr.Method = "GET";
            wr.Timeout = 10;
            try
            {
                using (WebResponse response = wr.GetResponse())
                {
                    using (Stream responseStream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(responseStream, Encoding.UTF8))
                        {
                            reader.ReadToEnd();
                            reader.Close();
                        }
                        responseStream.Close();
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
        #endregion  
        
        }
}
