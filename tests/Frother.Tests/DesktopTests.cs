using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using dive;
using Xunit;

namespace Frother.Tests
{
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
            string log = Path.Combine(Path.GetTempPath(), "frother-browser-" + Guid.NewGuid().ToString("N") + ".log");
            Environment.SetEnvironmentVariable("FROTHER_BROWSER_LOG", log);
            Conf.BrowserExe = Path.Combine(StandIn.Root, "stubs", "browser");
            TwitterStatus geotagged = Twitter.status_show(5005);
            string picture = "http://a0.twimg.com/profile_images/1002/bob_normal.png";
            Ui.Run(() =>
            {
                using (FormStatus form = new FormStatus())
                {
                    form.SetStatus(geotagged, null);
                    form.Show();
                    ListBoxEx rows = Ui.Field<ListBoxEx>(form, "lsStatus");
                    rows.SelectedIndex = rows.Items.ToList().FindIndex(row => row is ListBoxExRowText && ((ListBoxExRowText)row).Link == geotagged.GeoTag);
                    Ui.Answer("Yes");
                    Ui.Call(form, "lsStatus_Click", null, EventArgs.Empty);

                    rows.Items.Add(new ListBoxExRowText("Link:", picture, picture, true) { Id = "LINK:" + picture });
                    rows.SelectedIndex = rows.Items.Count - 1;
                    Ui.WhenOpen("FormPicture", viewer =>
                    {
                        Ui.Until(() => Ui.Field<PictureBox>(viewer, "pbThumbnail").Visible);
                        Ui.Answer("Yes");
                        Ui.Call(viewer, "miOpenBrwoser_Click", null, EventArgs.Empty);
                        viewer.Close();
                    });
                    Ui.Call(form, "lsStatus_Click", null, EventArgs.Empty);
                }

                using (FormColorDialog dialog = new FormColorDialog())
                {
                    dialog.Red = 10;
                    dialog.Green = 20;
                    dialog.Blue = 30;
                    dialog.Show();
                    TextBox blue = Ui.Field<TextBox>(dialog, "txBlue");
                    blue.Text = "300";
                    blue.Text = "180";
                    Assert.Equal(180, dialog.Blue);

                    // A Cancel that the check refused does not turn a later OK into a cancel.
                    blue.Text = "abc";
                    Ui.Answer("OK");
                    Ui.Click(dialog, "miCancel");
                    blue.Text = "90";
                    Ui.Click(dialog, "miOK");
                    Assert.False(dialog.Cancel);
                }
            });
            Ui.Until(() => File.Exists(log) && File.ReadAllText(log).Contains(picture));
            string opened = File.ReadAllText(log);
            Assert.Contains("http://maps.google.com/m/?q=26.2124,127.6809", opened);
        }
    }
}
