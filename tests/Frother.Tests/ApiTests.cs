using System;
using System.Collections.Generic;
using System.Linq;
using dive;
using Xunit;

namespace Frother.Tests
{
    [Collection("StandIn")]
    public class ApiTests
    {
        private readonly StandIn _standIn;

        public ApiTests(StandIn standIn)
        {
            _standIn = standIn;
        }

        [Fact]
        public void SignedHomeTimelineReadGivesTheSeededStatuses()
        {
            string body = StandIn.Download(Twitter.make_async_home_timeline(0, 0, 20));
            Dictionary<long, TwitterStatus> statuses = new Dictionary<long, TwitterStatus>();
            List<long> ids = Twitter.JsonParseStatuses(Json.Json.Parse(body)[0], statuses, new Dictionary<long, TwitterUser>());
            // 5001 is bob's seeded status, and 5004 replies to 5003, an id the parser keeps as
            // text.
            Assert.Contains(5001L, ids);
            Assert.Equal("bob", statuses[5001].User.ScreenName);
            Assert.Equal("5003", statuses[5004].InReplyToStatusId);
        }
    
        /// <summary>
        /// Each helper throws away the dictionaries the parser fills and returns the ids as listed,
        /// so an Equal on its result also checks order.
        /// </summary>
        private static List<long> Statuses(AsyncWebRequest request)
        {
            return Twitter.JsonParseStatuses(Json.Json.Parse(StandIn.Download(request))[0], new Dictionary<long, TwitterStatus>(), new Dictionary<long, TwitterUser>());
        }

        private static List<long> Users(AsyncWebRequest request)
        {
            return Twitter.JsonParseUsers(Json.Json.Parse(StandIn.Download(request))[0], new Dictionary<long, TwitterUser>());
        }

        private static List<long> Lists(AsyncWebRequest request)
        {
            return Twitter.JsonParseLists(Json.Json.Parse(StandIn.Download(request))[0], new Dictionary<long, TwitterList>(), new Dictionary<long, TwitterUser>());
        }

        [Fact]
        public void EachTimelineAndListOfTheProgramGivesTheSeededData()
        {
            Assert.Contains(5002L, Statuses(Twitter.make_async_mentions(0, 0, 20)));
            Assert.Contains(5006L, Statuses(Twitter.make_async_retweeted_to_me(0, 0, 20)));
            Assert.Contains(5009L, Statuses(Twitter.make_async_retweeted_by_me(0, 0, 20)));
            Assert.Contains(5007L, Statuses(Twitter.make_async_retweets_of_me(0, 0, 20)));
            // Equal checks order and length, so carol's statuses must come back newest first and
            // be exactly these two.
            Assert.Equal(new[] { 5008L, 5004L }, Statuses(Twitter.make_async_user_timeline("carol", 0, 5010, 2)));
            // 7002 must be absent here, because it shows up only in the sent list checked below.
            Assert.Equal(new[] { 7003L, 7001L }, Statuses(Twitter.make_async_direct_messages(0, 0, 20)));
            Assert.Contains(7002L, Statuses(Twitter.make_async_direct_messages_sent(0, 20)));
            Assert.Contains(5005L, Statuses(Twitter.make_async_favorites(0)));
            Assert.Equal(new[] { 5007L }, Statuses(Twitter.make_async_favorites(0, "bob")));
            Assert.Contains(5012L, Statuses(Twitter.make_async_lists_statuses(StandIn.User, "friends", 0, 0, 20)));
            // Friends and followers are sorted first, because the order the service returns them
            // in is not part of what is checked.
            Assert.Equal(new[] { 1002L, 1003L }, Users(Twitter.make_async_friends("-1", 0)).OrderBy(id => id));
            Assert.Equal(new[] { 1001L, 1003L }, Users(Twitter.make_async_followers("-1", 1002)).OrderBy(id => id));
            Assert.Equal(new[] { 1005L }, Users(Twitter.make_async_blocks_blocking(0)));
            Assert.Contains(3001L, Lists(Twitter.make_async_lists_index(StandIn.User, -1)));
            Assert.Equal(new[] { 3003L }, Lists(Twitter.make_async_lists_subscriptions(StandIn.User, -1)));
            Assert.Equal(new[] { 3003L }, Lists(Twitter.make_async_lists_memberships(StandIn.User, -1)));
        }

        [Fact]
        public void PostedStatusShowsInHomeTimeline()
        {
            Status status = new Status();
            status.status = "Posted from the tests, caf\u00e9 & more";
            Twitter.status_update(_standIn.Account, status);
            string body = Twitter.TwitterAPI("GET", "https://api.twitter.com/1/statuses/home_timeline.json", new Dictionary<string, string>(), true);
            Dictionary<long, TwitterStatus> statuses = new Dictionary<long, TwitterStatus>();
            List<long> ids = Twitter.JsonParseStatuses(Json.Json.Parse(body)[0], statuses, new Dictionary<long, TwitterUser>());
            // The accented letter survives the post and the read back, and the parsed text has the
            // ampersand doubled, which a Windows Forms label shows as a single one.
            Assert.Equal("Posted from the tests, caf\u00e9 && more", statuses[ids[0]].Text);
        }

        [Fact]
        public void WrongSignatureIsRefused()
        {
            Account wrong = new Account();
            wrong.oauth = true;
            wrong.access_token = _standIn.Account.access_token;
            wrong.access_token_secret = "not-the-secret";
            // Only the secret differs from the working account, so the refusal, a null result with
            // 401 in ErrorMessage, comes from the signature check; the last call shows the token
            // itself is good.
            Assert.Null(Twitter.TwitterAPI("GET", "https://api.twitter.com/1/help/test.json", new Dictionary<string, string>(), wrong));
            Assert.Contains("401", Twitter.ErrorMessage);
            Assert.NotNull(Twitter.TwitterAPI("GET", "https://api.twitter.com/1/help/test.json", new Dictionary<string, string>(), _standIn.Account));
        }

        [Fact]
        public void WrongPasswordGivesNoPin()
        {
            // The token is saved first, so the test can show that a failed sign-in returns an
            // empty string and leaves the stored token untouched.
            string token = Twitter.oauth_access_token;
            Assert.Equal("", Twitter.GetAccessToken(StandIn.User, "wrong-password"));
            Assert.Equal(token, Twitter.oauth_access_token);
        }

        [Fact]
        public void XAuthSignsItsParameters()
        {
            Assert.Equal("OK", Twitter.XAuthGetAccessToken("bob", "bob-pass"));
            Assert.StartsWith("1002-", Twitter.oauth_access_token);
            Assert.Equal("", Twitter.XAuthGetAccessToken("bob", "wrong"));
        }

        [Fact]
        public void DeleteAndDeleteMethodsSendWhatWasSigned()
        {
            Assert.Equal("OK", Twitter.lists_members_post(StandIn.User, "divers", "carol"));
            // The @alice/divers entry must appear after the post and be gone after the delete, so
            // both requests must have carried the parameters they were signed with.
            Assert.Contains("@alice/divers", Twitter.lists_memberships_filter_to_owned_lists("carol"));
            Assert.Equal("OK", Twitter.lists_members_delete(StandIn.User, "divers", "carol"));
            Assert.DoesNotContain("@alice/divers", Twitter.lists_memberships_filter_to_owned_lists("carol"));

            Twitter.direct_messages_new("Gone soon", "bob", _standIn.Account);
            // Max finds the message just sent only if it has the highest id among the sent
            // messages.
            long message = Statuses(Twitter.make_async_direct_messages_sent(0, 20)).Max();
            Twitter.direct_messages_destroy(message);
            Assert.DoesNotContain(message, Statuses(Twitter.make_async_direct_messages_sent(0, 20)));
        }
    }
}
