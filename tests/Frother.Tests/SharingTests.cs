/*
 * Exercises the picture-sharing and URL-shortening classes from the outside. Each test writes a
 * temporary file or picks a URL, then calls Upload or GetShortenUrl with the token pair of the
 * shared StandIn fixture. It checks the result by downloading it back through Conf.ProxyAddress or
 * by running the status form's unshorten handler. The Collection attribute puts these tests in the
 * xUnit "StandIn" collection, so they share one StandIn instance and never run in parallel with
 * other classes in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using dive;
using Xunit;

namespace Frother.Tests
{
    [Collection("StandIn")]
    public class SharingTests
    {
        private readonly StandIn _standIn;

        public SharingTests(StandIn standIn)
        {
            _standIn = standIn;
        }

        private static byte[] Fetch(string url)
        {
            // WebClient.DownloadData throws WebException on a failing response, so a URL that does
            // not serve the picture fails the test rather than returning wrong bytes.
            using (WebClient client = new WebClient())
            {
                client.Proxy = new WebProxy(Conf.ProxyAddress);
                return client.DownloadData(url);
            }
        }

        [Theory]
        [InlineData(PictureShareService.Twitpic)]
        [InlineData(PictureShareService.Plixi)]
        [InlineData(PictureShareService.YFrog)]
        [InlineData(PictureShareService.Twitter)]
        public void UploadGivesAUrlThatServesThePicture(int service)
        {
            // The service value is used directly as an array index, so the order here must match
            // the PictureShareService constants. A mismatch picks the wrong class or throws
            // IndexOutOfRangeException.
            PictureShare share = new PictureShare[] { new PictureShareTwitpic(), new PictureSharePlixi(), new PictureShareYFrog(), new PictureShareTwitter() }[service];
            string file = Path.Combine(Path.GetTempPath(), "frother-upload-" + service + ".png");
            // The service index is written into the bytes, so each service's upload has distinct
            // content and the final comparison cannot pass on another service's picture.
            byte[] picture = new byte[] { 0x89, 0x50, 0x4e, 0x47, 1, 2, 3, (byte)service, 0, 13, 10, 255 };
            File.WriteAllBytes(file, picture);
            share.Status = "Picture " + service;
            Dictionary<string, string> param = new Dictionary<string, string> { { "status", share.Status } };

            // The returned dictionary is keyed by the local file path, which is why the URL is
            // looked up with file.
            Dictionary<string, string> urls = share.Upload(new List<string> { file }, param, _standIn.Account.access_token, _standIn.Account.access_token_secret);

            Assert.Equal(picture, Fetch(urls[file]));
            // Only the Twitter service is expected to set Tweeted.
            Assert.Equal(service == PictureShareService.Twitter, share.Tweeted);
        }

        [Fact]
        public void FailedUploadIsLeftOutWithItsError()
        {
            string file = Path.Combine(Path.GetTempPath(), "frother-upload-failed.png");
            File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
            // The plain PictureShare base class is included with two services. Under the wrong
            // secret, every one of them must return an empty dictionary and leave a non-empty
            // ErrorMessage.
            foreach (PictureShare share in new PictureShare[] { new PictureShareTwitpic(), new PictureShareYFrog(), new PictureShare() })
            {
                Dictionary<string, string> urls = share.Upload(new List<string> { file }, new Dictionary<string, string> { { "status", "x" } },
                    _standIn.Account.access_token, "wrong-secret");
                Assert.Empty(urls);
                Assert.False(string.IsNullOrEmpty(share.ErrorMessage));
            }
        }

        [Fact]
        public void ShortUrlsOfBothServicesExpandBack()
        {
            string longUrl = "http://tea.example.com/green?kind=sencha&cup=2";
            foreach (ShortenUrl service in new ShortenUrl[] { new ShortenUrlBitLy(), new ShortenUrlGooGl() })
            {
                string shortUrl = service.GetShortenUrl(longUrl);
                Assert.Matches("^http://(bit.ly|goo.gl)/\\w+$", shortUrl);
                Ui.Run(() =>
                {
                    using (FormStatus form = new FormStatus())
                    {
                        ListBoxEx list = Ui.Field<ListBoxEx>(form, "lsStatus");
                        list.Items.Add(new ListBoxExRowText("", shortUrl, shortUrl) { Id = "LINK:" + shortUrl });
                        list.SelectedIndex = list.Items.Count - 1;
                        // The handler is expected to replace the selected row's Id with "LINK:"
                        // plus the expanded long URL.
                        Ui.Call(form, "mi_ClickUnshorten", null, EventArgs.Empty);
                        Assert.Equal("LINK:" + longUrl, list.Items[list.Items.Count - 1].Id);
                    }
                });
            }
            // The base ShortenUrl class yields an empty string rather than a short URL.
            Assert.Equal("", new ShortenUrl().GetShortenUrl(longUrl));
        }
    }
}
