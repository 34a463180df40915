using System;
using System.Collections.Generic;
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
            Assert.Contains(5001L, ids);
            Assert.Equal("bob", statuses[5001].User.ScreenName);
            Assert.Equal("5003", statuses[5004].InReplyToStatusId);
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
            Assert.Equal("Posted from the tests, caf\u00e9 && more", statuses[ids[0]].Text);
        }

        [Fact]
        public void WrongSignatureIsRefused()
        {
            Account wrong = new Account();
            wrong.oauth = true;
            wrong.access_token = _standIn.Account.access_token;
            wrong.access_token_secret = "not-the-secret";
            Assert.Null(Twitter.TwitterAPI("GET", "https://api.twitter.com/1/help/test.json", new Dictionary<string, string>(), wrong));
            Assert.Contains("401", Twitter.ErrorMessage);
            Assert.NotNull(Twitter.TwitterAPI("GET", "https://api.twitter.com/1/help/test.json", new Dictionary<string, string>(), _standIn.Account));
        }

        [Fact]
        public void WrongPasswordGivesNoPin()
        {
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
            Assert.Contains("@alice/divers", Twitter.lists_memberships_filter_to_owned_lists("carol"));
            Assert.Equal("OK", Twitter.lists_members_delete(StandIn.User, "divers", "carol"));
            Assert.DoesNotContain("@alice/divers", Twitter.lists_memberships_filter_to_owned_lists("carol"));
        }
    }
}
