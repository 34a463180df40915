/*
 * Checks parts of the program that need no network: reading a language file, saving and reloading
 * settings and accounts, storing a password, and the program's own HMAC-SHA1. The extern alias
 * reaches types the program declares under framework namespaces, here its HMACSHA1, which would
 * otherwise clash with the framework class of that name. The settings test writes the real
 * frother.xml in the user folder, so it saves again and writes the old text back before it ends.
 */
extern alias frother;

using System;
using System.IO;
using System.Text;
using dive;
using Xunit;

namespace Frother.Tests
{
    public class BasicsTests
    {
        [Fact]
        public void LanguageLoadReadsCategoriesAndSkipsComments()
        {
            string file = Path.GetTempFileName();
            // The text covers a key before any section (read back under root), a line starting
            // with a semicolon, a repeated key, spaces around the equals sign, a value holding a
            // second equals sign, and a last line ending in a bare line feed.
            File.WriteAllText(file, "TOP=root value\r\n; COMMENT=no\r\n[Word]\r\nOK=Yes\r\nOK=Again\r\nSPACED = with spaces\r\nURL=a?b=c\r\n[Other]\r\nOK=Other yes\n");
            try
            {
                Language.Load(file);
                Assert.Equal("root value", Language.GetString("root", "TOP"));
                // The second OK in Word replaces the first, so the later line wins.
                Assert.Equal("Again", Language.GetString("Word", "OK"));
                Assert.Equal("Other yes", Language.GetString("Other", "OK"));
                Assert.Equal("with spaces", Language.GetString("Word", "SPACED"));
                Assert.Equal("a?b=c", Language.GetString("Word", "URL"));
                // A commented-out key reads like a missing one: the section and key come back
                // wrapped as %(Section/KEY).
                Assert.Equal("%(Word/COMMENT)", Language.GetString("Word", "COMMENT"));
                Assert.Equal("%(Word/MISSING)", Language.GetString("Word", "MISSING"));
            }
            finally
            {
                File.Delete(file);
                // Loading the English file again gives the other tests the strings they expect.
                Language.Load(Path.Combine(Conf.LangFolder, "Frother.en-US.txt"));
            }
        }

        [Fact]
        public void ConfSaveThenLoadKeepsSettingsAndAccounts()
        {
            Account account = new Account();
            account.id = 12345;
            account.name = "Round Trip";
            account.screen_name = "roundtrip";
            account.password = "secret";
            account.oauth = false;
            account.access_token = "token";
            account.access_token_secret = "token-secret";
            Conf.Accounts["roundtrip"] = account;
            Conf.DefaultUser = "roundtrip";
            Conf.ProxyEnabled = true;
            Conf.ProxyAddress = "http://127.0.0.1:1/";
            Conf.HomeTimeLineCount = 120;
            Conf.ShortenService = 1;
            Conf.HomeTimelineWithMentions = false;
            Conf.AutoUpdateTime = 15;
            Conf.Save();

            // Load adds the menu items it reads to those there.
            Conf.Accounts.Clear();
            Conf.MenuItems.Clear();
            Conf.HomeTimeLineCount = 20;
            Conf.ProxyEnabled = false;
            Conf.ShortenService = 0;
            Conf.HomeTimelineWithMentions = true;
            Conf.AutoUpdateTime = -1;
            Conf.Load();

            Assert.True(Conf.ProxyEnabled);
            Assert.Equal("http://127.0.0.1:1/", Conf.ProxyAddress);
            Assert.Equal(120, Conf.HomeTimeLineCount);
            Assert.Equal(1, Conf.ShortenService);
            Assert.False(Conf.HomeTimelineWithMentions);
            Assert.Equal(15, Conf.AutoUpdateTime);
            Account read = Conf.Accounts["roundtrip"];
            Assert.Equal(12345, read.id);
            Assert.Equal("secret", read.password);
            Assert.Equal("token-secret", read.access_token_secret);

            // Removes the test account and resets the flags before saving again; ProxyAddress,
            // HomeTimeLineCount and DefaultUser keep the values set above.
            Conf.Accounts.Remove("roundtrip");
            Conf.ProxyEnabled = false;
            Conf.ShortenService = 0;
            Conf.HomeTimelineWithMentions = true;
            Conf.AutoUpdateTime = -1;
            Conf.Save();

            // A filter that is no pattern is skipped, and a truncated file keeps what came before
            // the cut and is closed.
            string file = Path.Combine(Conf.UserFolder, "frother.xml");
            string saved = File.ReadAllText(file);
            // a(b is not a valid Regex pattern because its group is never closed, and the file
            // breaks off in the middle of the element after tea.
            File.WriteAllText(file, "<FrotherConfig><FilterString>a(b</FilterString><FilterString>tea</FilterString><Time");
            Conf.FilterString.Clear();
            try
            {
                Conf.Load();
                Assert.Equal(new[] { "tea" }, Conf.FilterString);
                Assert.Matches(Conf.FilterRegex, "green tea");
                // With FileShare.None the open throws while any other handle to the file is open,
                // so this passes only if Load released the file.
                File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
            }
            finally
            {
                File.WriteAllText(file, saved);
                Conf.FilterString.Clear();
            }
        }

        [Fact]
        public void AccountPasswordIsStoredEncrypted()
        {
            Account account = new Account();
            account.password = "p@ss wörd";
            // password_ holds the stored form and password gives back the plain text, with the
            // space and the non-ASCII letter intact.
            Assert.NotEqual("p@ss wörd", account.password_);
            Assert.Equal("p@ss wörd", account.password);
        }

        [Fact]
        public void Hmacsha1MatchesRfc2202()
        {
            // RFC 2202 test case 2, and test case 6 with a key longer than the block.
            var hmac = new frother::System.Security.Cryptography.HMACSHA1(Encoding.ASCII.GetBytes("Jefe"));
            Assert.Equal("effcdf6ae5eb2fa2d27416d5f184df9c259a7c79",
                Hex(hmac.ComputeHash(Encoding.ASCII.GetBytes("what do ya want for nothing?"))));
            // 80 bytes is more than SHA-1's 64-byte block, so this key is hashed before it is
            // used.
            byte[] longKey = new byte[80];
            for (int i = 0; i < longKey.Length; i++)
                longKey[i] = 0xaa;
            hmac = new frother::System.Security.Cryptography.HMACSHA1(longKey);
            Assert.Equal("aa4ae5e15272d00e95705637ce8a3b55ed402112",
                Hex(hmac.ComputeHash(Encoding.ASCII.GetBytes("Test Using Larger Than Block-Size Key - Hash Key First"))));
        }

        /// <summary>
        /// BitConverter writes pairs such as EF-FC; dropping the hyphens and lowering the case
        /// gives effc, the form of the expected strings.
        /// </summary>
        private static string Hex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }
    }
}
