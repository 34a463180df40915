/*
 * Checks the main window and the language table. The tests confirm that every key the sources look
 * up has a translation, that the main form builds its menus and lists and redraws after theme
 * changes, and that reloads and the user stream keep working after aborts. The abort test signs
 * bob in through XAuth so it can post statuses, which the main form must then read back by reload
 * and by stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using dive;
using Xunit;

namespace Frother.Tests
{
    [Collection("StandIn")]
    public class MainFormTests
    {
        private readonly StandIn _standIn;

        public MainFormTests(StandIn standIn)
        {
            _standIn = standIn;
        }

        [Fact]
        public void LanguageFileCoversEveryKeyOfTheSources()
        {
            // Every .cs file under the src folder of StandIn.Root is joined into one text to
            // search.
            string src = Path.Combine(StandIn.Root, "src");
            string code = string.Join("\n", Directory.GetFiles(src, "*.cs", SearchOption.AllDirectories).Select(File.ReadAllText));
            // Each ViewMode_ constant is mapped to its string value so that calls passing a
            // constant can be resolved. Where a constant is declared more than once, the first
            // declaration wins.
            Dictionary<string, string> constants = Regex.Matches(code, "const string (ViewMode_\\w+) = \"(\\w+)\"").Cast<Match>()
                .GroupBy(m => m.Groups[1].Value).ToDictionary(g => g.Key, g => g.First().Groups[2].Value);
            List<string> missing = new List<string>();
            // Group 1 is the first argument, group 3 a literal second argument and group 4 a
            // ViewMode_ constant. For example, GetString("X", ViewMode_Home) looks up
            // constants["ViewMode_Home"].
            foreach (Match m in Regex.Matches(code, "GetString\\s*\\(\\s*\"([^\"]+)\"\\s*,\\s*(\"([^\"]+)\"|(ViewMode_\\w+))\\s*\\)"))
            {
                string key = m.Groups[3].Success ? m.Groups[3].Value : constants[m.Groups[4].Value];
                // A lookup with no entry returns text starting with "%(", which is what marks a
                // key as missing here and in the menu check below.
                if (Language.GetString(m.Groups[1].Value, key).StartsWith("%("))
                    missing.Add(m.Groups[1].Value + "/" + key);
            }
            Assert.Empty(missing);
        }

        [Fact]
        public void MainFormOpensWithItsMenusAndCloses()
        {
            Ui.Run(() =>
            {
                using (FormFrother form = new FormFrother())
                {
                    form.Show();
                    Ui.Until(() => form.Visible);
                    Assert.True(form.Menu.MenuItems.Count >= 2);
                    Assert.DoesNotContain(form.Menu.MenuItems.Cast<MenuItem>(), item => item.Text.StartsWith("%("));
                    // _listbox maps view names to their list boxes, and HOME must be among them.
                    Assert.True(Ui.Field<Dictionary<string, ListBoxEx>>(form, "_listbox").ContainsKey("HOME"));

                    // A theme with a background image, then one without, as the settings apply them.
                    FrotherTheme theme = Conf.CurrentTheme;
                    try
                    {
                        // An 8x8 PNG built in memory supplies the bytes for the background image.
                        MemoryStream png = new MemoryStream();
                        using (System.Drawing.Bitmap image = new System.Drawing.Bitmap(8, 8))
                            image.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                        Conf.CurrentTheme = new FrotherTheme();
                        Conf.CurrentTheme.BackGroundImage = png.ToArray();
                        // SetupScreen runs first with an image and then with a theme that has
                        // none. Painting the HOME list afterwards must not throw under the final
                        // theme.
                        Ui.Call(form, "SetupScreen");
                        Conf.CurrentTheme = new FrotherTheme();
                        Ui.Call(form, "SetupScreen");
                        ListBoxEx home = Ui.Field<Dictionary<string, ListBoxEx>>(form, "_listbox")["HOME"];
                        using (System.Drawing.Bitmap canvas = new System.Drawing.Bitmap(home.Width, home.Height))
                        using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(canvas))
                            Ui.Call(home, "OnPaint", new PaintEventArgs(g, home.ClientRectangle));
                    }
                    finally
                    {
                        // The original theme is restored in finally so that other tests draw with
                        // it.
                        Conf.CurrentTheme = theme;
                    }
                    form.Close();
                }
            });
        }

        [Fact]
        public void StreamAndFetchGoOnAfterAbort()
        {
            Account bob = new Account();
            bob.oauth = true;
            // XAuth fills Twitter.oauth_access_token and its secret. They are copied into bob's
            // account for the Post calls below.
            Assert.Equal("OK", Twitter.XAuthGetAccessToken("bob", "bob-pass"));
            bob.access_token = Twitter.oauth_access_token;
            bob.access_token_secret = Twitter.oauth_access_token_secret;

            Ui.Run(() =>
            {
                using (FormFrother form = new FormFrother())
                {
                    form.Show();
                    // Fetches aborted while the paused stand-in holds them, then a fetch that reaches it.
                    _standIn.Pause(true);
                    try
                    {
                        // Two rounds cover an abort that follows an earlier aborted fetch. Each
                        // reload must have set _async before the abort runs.
                        for (int i = 0; i < 2; i++)
                        {
                            Ui.Call(form, "btReload_Click", null, EventArgs.Empty);
                            Assert.NotNull(Ui.Field<AsyncWebRequest>(form, "_async"));
                            Ui.Call(form, "miAbortAPI_Click", null, EventArgs.Empty);
                        }
                    }
                    finally
                    {
                        _standIn.Pause(false);
                    }
                    // With the fixture unpaused, the next reload must list the new post and then
                    // re-enable mnReload.
                    Post(bob, "Fetched after the abort");
                    Ui.Call(form, "btReload_Click", null, EventArgs.Empty);
                    ListBoxEx home = Ui.Field<ListBoxEx>(form, "lsStatuses");
                    Ui.Until(() => home.Items.OfType<ListBoxExRowStatus>().Any(r => r.Status.Text == "Fetched after the abort"));
                    Ui.Until(() => Ui.Field<MenuItem>(form, "mnReload").Enabled);

                    ListBoxEx stream = Ui.Field<ListBoxEx>(form, "lsUserStream");
                    Ui.Call(form, "mnUserStream_Click", null, EventArgs.Empty);
                    // The loop starts, stops and restarts the stream, so the second pass shows
                    // that a stream can begin again after an abort.
                    foreach (string text in new[] { "Live from the stream", "Live again" })
                    {
                        // The START row at the top begins the stream when clicked, and it must be
                        // back at the top after each stop.
                        Assert.Equal("START", stream.Items[0].Id);
                        stream.ClickRow(0);
                        // The started stream is given two seconds of waiting before anything is
                        // posted.
                        Pump(2000);
                        Post(bob, text);
                        Ui.Until(() => stream.Items.OfType<ListBoxExRowStatus>().Any(r => r.Status.Text == text));

                        Ui.Call(form, "miAbortAPI_Click", null, EventArgs.Empty);
                        // After the abort, 2.5 seconds pass on each side of the post, and the post
                        // must still not appear in the list.
                        Pump(2500);
                        Post(bob, "After the stop");
                        Pump(2500);
                        Assert.DoesNotContain(stream.Items.OfType<ListBoxExRowStatus>(), r => r.Status.Text == "After the stop");
                    }
                    form.Close();
                }
            });
        }

        /// <summary>
        /// Posts as the given account, through Twitter.status_update, outside the form.
        /// </summary>
        private static void Post(Account account, string text)
        {
            Status status = new Status();
            status.status = text;
            Twitter.status_update(account, status);
        }

        /// <summary>
        /// Waits by polling a clock check through Ui.Until instead of blocking with Sleep.
        /// </summary>
        private static void Pump(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            Ui.Until(() => DateTime.Now > end);
        }
    }
}
