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
    }
}
