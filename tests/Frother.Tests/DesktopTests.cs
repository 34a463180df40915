/*
 * Drives the status view, picture viewer, GPS form and colour dialog on the UI thread through
 * Ui.Run, as one long scenario in which later steps reuse the status form and its rows.
 * Conf.BrowserExe points at a script under StandIn.Root, and FROTHER_BROWSER_LOG names a per-run
 * log file, so every URL sent to the browser can be read back after Ui.Run returns. Values seen
 * inside dialog callbacks are copied into locals such as dragged and emptyStatusOpened, and are
 * asserted only once the UI run has ended.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using dive;
using Xunit;

namespace Frother.Tests
{
    /// <summary>
    /// Under xUnit, classes in the "StandIn" collection share one StandIn instance, passed in
    /// through the constructor, and never run in parallel with each other. That matters because
    /// these tests change global Conf settings and pause the fixture.
    /// </summary>
    [Collection("StandIn")]
    public class DesktopTests
    {
        private readonly StandIn _standIn;

        public DesktopTests(StandIn standIn)
        {
            _standIn = standIn;
        }

        [Fact]
        public void GeotagMapPictureBrowserAndCorrectedColourWork()
        {
            // A GUID in the file name keeps a log left by an earlier run from satisfying the wait
            // on the log at the end of the test.
            string log = Path.Combine(Path.GetTempPath(), "frother-browser-" + Guid.NewGuid().ToString("N") + ".log");
            Environment.SetEnvironmentVariable("FROTHER_BROWSER_LOG", log);
            Conf.BrowserExe = Path.Combine(StandIn.Root, "stubs", "browser");
            // The status is fetched before Ui.Run starts; its GeoTag is the link that the first
            // row selection looks for.
            TwitterStatus geotagged = Twitter.status_show(5005);
            string picture = "http://a0.twimg.com/profile_images/1002/bob_normal.png";
            int dragged = 0;
            bool emptyStatusOpened = false;
            Ui.Run(() =>
            {
                using (FormStatus form = new FormStatus())
                {
                    form.SetStatus(geotagged, null);
                    form.Show();
                    ListBoxEx rows = Ui.Field<ListBoxEx>(form, "lsStatus");
                    // This selects the text row whose Link equals the status GeoTag, so the click
                    // below acts on the map link.
                    rows.SelectedIndex = rows.Items.ToList().FindIndex(row => row is ListBoxExRowText && ((ListBoxExRowText)row).Link == geotagged.GeoTag);
                    // Ui.Answer supplies the reply to the confirmation that the click raises.
                    // "Yes" lets the map link reach the browser, which the log assertion after
                    // Ui.Run depends on.
                    Ui.Answer("Yes");
                    Ui.Call(form, "lsStatus_Click", null, EventArgs.Empty);

                    // The picture link row is added by hand with the same LINK: Id form as the
                    // other link rows, so that clicking it opens a FormPicture.
                    rows.Items.Add(new ListBoxExRowText("Link:", picture, picture, true) { Id = "LINK:" + picture });
                    rows.SelectedIndex = rows.Items.Count - 1;
                    // The handler is registered before the click below, because that click opens
                    // the viewer and the handler must then act on it.
                    Ui.WhenOpen("FormPicture", viewer =>
                    {
                        PictureBox box = Ui.Field<PictureBox>(viewer, "pbThumbnail");
                        // The drag is not started until the thumbnail has become visible.
                        Ui.Until(() => box.Visible);
                        // A drag of 30 to the right; the pointer then stays, 10 into the moved box.
                        int left = box.Left;
                        Ui.Call(viewer, "pbThumbnail_MouseDown", box, new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
                        Ui.Call(viewer, "pbThumbnail_MouseMove", box, new MouseEventArgs(MouseButtons.Left, 0, 40, 10, 0));
                        Ui.Call(viewer, "pbThumbnail_MouseMove", box, new MouseEventArgs(MouseButtons.Left, 0, 10, 10, 0));
                        // The box should have moved 30. The third event, at x=10 relative to the
                        // already moved box, must not add to that.
                        dragged = box.Left - left;
                        // "Yes" confirms opening the picture URL in the browser, which is the URL
                        // the final wait on the log looks for.
                        Ui.Answer("Yes");
                        Ui.Call(viewer, "miOpenBrowser_Click", null, EventArgs.Empty);
                        viewer.Close();
                    });
                    // This click on the picture row opens the viewer that the handler above drives
                    // and closes.
                    Ui.Call(form, "lsStatus_Click", null, EventArgs.Empty);

                    // A viewer closed by its window while the picture is held ends its request,
                    // whose callbacks would otherwise Invoke on the closed viewer when the reply
                    // arrives. The test host ignores exceptions on other threads, so the ended
                    // request is what is checked.
                    AsyncWebRequest held = null;
                    _standIn.Pause(true);
                    try
                    {
                        Ui.WhenOpen("FormPicture", viewer =>
                        {
                            // The loop polls until the viewer has stored its download in
                            // _asyncDownload. Because the fixture is paused, the close then
                            // happens while that request is still held.
                            Ui.Until(() => (held = Ui.Field<AsyncWebRequest>(viewer, "_asyncDownload")) != null);
                            viewer.Close();
                        });
                        rows.SelectedIndex = rows.Items.Count - 1;
                        Ui.Call(form, "lsStatus_Click", null, EventArgs.Empty);
                    }
                    finally
                    {
                        // The unpause sits in finally so that a failure here cannot leave later
                        // tests in the collection waiting on held replies.
                        _standIn.Pause(false);
                    }
                    Assert.True(held.IsCompleted);

                    // A link to a status that can't be fetched opens no empty status view.
                    string missing = "http://twitter.com/bob/status/999999";
                    rows.Items.Add(new ListBoxExRowText("Link:", missing, missing, true) { Id = "LINK:" + missing });
                    rows.SelectedIndex = rows.Items.Count - 1;
                    // A Windows Forms timer ticks on the UI thread's message loop every 100 ms,
                    // including while the click below is waiting. This lets it close any other
                    // visible FormStatus and record that one was opened.
                    System.Windows.Forms.Timer watch = new System.Windows.Forms.Timer { Interval = 100 };
                    watch.Tick += delegate
                    {
                        foreach (Form other in Application.OpenForms.Cast<Form>().Where(f => f is FormStatus && f != form && f.Visible).ToList())
                        {
                            emptyStatusOpened = true;
                            other.Close();
                        }
                    };
                    watch.Start();
                    // "OK" answers the message that the click raises for the status that cannot be
                    // fetched.
                    Ui.Answer("OK");
                    Ui.Call(form, "lsStatus_Click", null, EventArgs.Empty);
                    watch.Dispose();
                }

                // Under a locale with a decimal comma the map link keeps decimal points.
                CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                Environment.SetEnvironmentVariable("FROTHER_GPS", "35.6812,139.7671");
                // Under de-DE, 35.6812 formats as "35,6812", so a link built with the current
                // culture would not match the expected "35.6812%2C139.7671".
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                try
                {
                    using (FormGps gps = new FormGps())
                    {
                        gps.Show();
                        Ui.Call(gps, "btGps_Click", null, EventArgs.Empty);
                        ListBoxEx rows = Ui.Field<ListBoxEx>(gps, "lsGps");
                        // The test waits until the GPS reply has filled at least three rows before
                        // it looks for the map link.
                        Ui.Until(() => rows.Items.Count >= 3);
                        Assert.Contains(rows.Items.OfType<ListBoxExRowTextTwoRows>(), r => r.Link == "http://maps.google.com/m/?q=35.6812%2C139.7671");
                        gps.Close();
                    }
                }
                finally
                {
                    // Both the culture and the variable are restored in finally, because they
                    // outlive this test.
                    Thread.CurrentThread.CurrentCulture = culture;
                    Environment.SetEnvironmentVariable("FROTHER_GPS", null);
                }

                using (FormColorDialog dialog = new FormColorDialog())
                {
                    dialog.Red = 10;
                    dialog.Green = 20;
                    dialog.Blue = 30;
                    dialog.Show();
                    TextBox blue = Ui.Field<TextBox>(dialog, "txBlue");
                    // 300 is outside the 0-255 range of a colour channel. Blue reading 180
                    // afterwards shows that the later valid text is what the dialog keeps.
                    blue.Text = "300";
                    blue.Text = "180";
                    Assert.Equal(180, dialog.Blue);

                    // A Cancel that the check refused does not turn a later OK into a cancel.
                    blue.Text = "abc";
                    // "OK" dismisses the message shown when Cancel is refused because of "abc".
                    Ui.Answer("OK");
                    Ui.Click(dialog, "miCancel");
                    blue.Text = "90";
                    Ui.Click(dialog, "miOK");
                    // After the refused Cancel, entering 90 and choosing OK must close as a real
                    // OK, with Cancel still false.
                    Assert.False(dialog.Cancel);
                }
            });
            // These checks run after Ui.Run on the values the callbacks stored: a 30 pixel drag,
            // and no empty status view.
            Assert.Equal(30, dragged);
            Assert.False(emptyStatusOpened);
            // The log is polled until it contains the picture URL. The map link from the first
            // click is then expected in the same log text.
            Ui.Until(() => File.Exists(log) && File.ReadAllText(log).Contains(picture));
            string opened = File.ReadAllText(log);
            Assert.Contains("http://maps.google.com/m/?q=26.2124,127.6809", opened);
        }
    }
}
