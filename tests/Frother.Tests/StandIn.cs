using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using dive;
using Xunit;

namespace Frother.Tests
{
    /// <summary>
    /// Starts the web services stand-in, trusts its CA for Mono, points the program's proxy
    /// setting at it and signs in as the seeded user alice, as the program does at start.
    /// </summary>
    public class StandIn : IDisposable
    {
        public const string User = "alice";
        public const string Password = "alice-pass";

        private readonly Process _process;

        public int Port { get; private set; }

        /// <summary>
        /// The checkout's top folder.
        /// </summary>
        public static string Root
        {
            get
            {
                string root = AppDomain.CurrentDomain.BaseDirectory;
                while (!Directory.Exists(Path.Combine(root, "stubs", "TwitterStandIn")))
                    root = Path.GetDirectoryName(root.TrimEnd('/'));
                return root;
            }
        }

        public StandIn()
        {
            string root = Root;
            string dll = Path.Combine(root, "stubs", "TwitterStandIn", "bin", "Debug", "net10.0", "TwitterStandIn.dll");
            string state = Path.Combine(Path.GetTempPath(), "frother-standin-tests");

            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            _process = Process.Start(new ProcessStartInfo("dotnet", string.Format("\"{0}\" --port {1} --state \"{2}\"", dll, Port, state))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            string line = _process.StandardOutput.ReadLine();
            Assert.Contains("listening", line);
            new Thread(() => { while (_process.StandardOutput.ReadLine() != null) { } }) { IsBackground = true }.Start();
            Process.Start(new ProcessStartInfo("cert-sync", "--quiet --user \"" + Path.Combine(state, "ca.crt") + "\"") { UseShellExecute = false }).WaitForExit();

            // The timelines that earlier runs saved hold the ids of an earlier stand-in.
            foreach (string log in Directory.GetFiles(Conf.DataFolder, "*.json"))
                File.Delete(log);

            OAuthHelper.SetConsumerKey("YOUR_CONSUMER_KEY");
            OAuthHelper.SetConsumerSecret("YOUR_CONSUMER_SECRET");
            ApplyProxy();
            string signIn = Twitter.GetAccessToken(User, Password);
            Assert.True(signIn == "OK", "sign-in failed: " + Twitter.ErrorMessage);
            _account = new Account();
            _account.id = 1001;
            _account.name = "Alice Liddell";
            _account.screen_name = User;
            _account.oauth = true;
            _account.access_token = Twitter.oauth_access_token;
            _account.access_token_secret = Twitter.oauth_access_token_secret;
            Apply();
        }

        private Account _account;

        private void ApplyProxy()
        {
            Conf.ProxyEnabled = true;
            Conf.ProxyAddress = string.Format("http://127.0.0.1:{0}/", Port);
            AsyncWebRequest settings = new AsyncWebRequest();
            settings.SetConnectionTimeoutSec(Conf.ConnectionTimeoutSec);
            settings.SetProxyAddress(Conf.ProxyAddress);
        }

        /// <summary>
        /// Puts the proxy setting and the signed-in account into Conf, as the program has them
        /// after start.
        /// </summary>
        public void Apply()
        {
            ApplyProxy();
            Conf.Accounts[User] = _account;
            Conf.SelectedUser = User;
            OAuthHelper.SetAccessToken(_account.access_token);
            OAuthHelper.SetAccessTokenSecret(_account.access_token_secret);
        }

        /// <summary>
        /// Stops or resumes the stand-in's process, so that the requests it was sent stay in flight.
        /// </summary>
        public void Pause(bool paused)
        {
            Process.Start("kill", (paused ? "-STOP " : "-CONT ") + _process.Id).WaitForExit();
        }

        public Account Account
        {
            get { return _account; }
        }

        /// <summary>
        /// Runs an async request to its end and returns the body read.
        /// </summary>
        internal static string Download(AsyncWebRequest request)
        {
            MemoryStream data = new MemoryStream();
            string result = null;
            ManualResetEvent done = new ManualResetEvent(false);
            request.DataStream = data;
            request.CompleteFunction = delegate { result = new StreamReader(data).ReadToEnd(); done.Set(); };
            request.ErrorFunction = delegate { result = "ERROR " + request.ErrorMessage; done.Set(); };
            request.BeginDownload();
            Assert.True(done.WaitOne(30000), "request timed out");
            return result;
        }

        public void Dispose()
        {
            if (!_process.HasExited)
                _process.Kill();
            Conf.ProxyEnabled = false;
        }
    }

    [CollectionDefinition("StandIn")]
    public class StandInCollection : ICollectionFixture<StandIn>
    {
    }
}
