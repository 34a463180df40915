/*
 * Checks the Json parser and serializer, and Twitter.JsonParseStatuses built on them, against
 * literal text. StatusReply is a one-status array that combines escapes, a surrogate pair, an HTML
 * entity, a 64-bit id, null fields and an entities URL. JsonParseStatuses fills the dictionary it
 * is given with TwitterStatus objects and returns their ids in order, which the tests use as keys.
 */
using System;
using System.Collections.Generic;
using dive;
using Json;
using Xunit;

namespace Frother.Tests
{
    public class JsonTests
    {
        /// <summary>
        /// The id 123456789012345678 is above 2^53, so a double could not hold it exactly.
        /// Asserting the exact long shows that ids keep every digit.
        /// </summary>
        private const string StatusReply = @"[{""created_at"":""Tue Dec 01 09:05:00 +0000 2026"",""id"":123456789012345678,""id_str"":""123456789012345678"",
""text"":""Tea \""time\"" \u00e9 \ud83d\ude00 at http:\/\/t.co\/abc &amp; more"",""truncated"":false,""favorited"":true,
""in_reply_to_status_id"":123456789012345677,""in_reply_to_user_id"":null,""geo"":null,
""source"":""<a href=\""http:\/\/example.com\/\"" rel=\""nofollow\"">Client<\/a>"",
""user"":{""id"":1001,""id_str"":""1001"",""name"":""Alice"",""screen_name"":""alice"",""protected"":false,""followers_count"":3,""listed_count"":0,""utc_offset"":32400,""created_at"":""x""},
""entities"":{""urls"":[{""url"":""http:\/\/t.co\/abc"",""expanded_url"":""http:\/\/example.com\/long"",""indices"":[29,46]}],""user_mentions"":[],""hashtags"":[]}}]";

        [Fact]
        public void StatusReplyIsReadTheWayTwitterReadsIt()
        {
            JsonObject json = Json.Json.Parse(StatusReply)[0];
            Dictionary<long, TwitterStatus> statuses = new Dictionary<long, TwitterStatus>();
            List<long> ids = Twitter.JsonParseStatuses(json, statuses, new Dictionary<long, TwitterUser>());

            TwitterStatus status = statuses[Assert.Single(ids)];
            Assert.Equal(123456789012345678L, status.Id);
            Assert.Equal("Tea \"time\" \u00e9 \ud83d\ude00 at http://t.co/abc && more", status.Text);
            // The reply id and the flags come back as their JSON text, so 123456789012345677 is a
            // string and true is "true".
            Assert.Equal("123456789012345677", status.InReplyToStatusId);
            Assert.Equal("true", status.Favorited);
            Assert.Equal("false", status.Truncated);
            Assert.Equal("alice", status.User.ScreenName);
            Assert.Equal("Client", status.ClientName);
            // geo is null in the reply, so no GeoTag is set.
            Assert.True(string.IsNullOrEmpty(status.GeoTag));
            Assert.Equal("http://example.com/long", status.EntitiesUrls["http://t.co/abc"].ExpandedUrl);
        }

        [Fact]
        public void ValuesKeepTheirTextAndTypes()
        {
            // Numbers keep their source text, so -12.5e3 reads back as "-12.5e3" rather than as
            // 12500 reformatted.
            JsonObject json = Json.Json.Parse(@"{""n"":-12.5e3,""t"":true,""z"":null,""a"":[1,""x""],""s"":""a\/b\nc""}")[0];
            Assert.Equal("-12.5e3", (string)json["n"]);
            Assert.Equal("true", (string)json["t"]);
            // A JSON null is a present value of type Null whose string cast gives null. A missing
            // key differs: the indexer itself returns null.
            Assert.Null((string)json["z"]);
            Assert.Equal(JsonObjectType.Null, json["z"].Type);
            Assert.Null(json["missing"]);
            Assert.False(json.IsDefined("missing"));
            Assert.Equal(1, (int)json["a"][0]);
            Assert.Equal(new[] { "1", "x" }, new List<JsonObject>(json["a"].Values).ConvertAll(v => (string)v));
            Assert.Equal("a/b\nc", (string)json["s"]);
        }

        [Fact]
        public void ShortenerRequestIsSerializedWithEscapes()
        {
            JsonObject root = new JsonObject(JsonObjectType.Object);
            JsonObject longUrl = new JsonObject(JsonObjectType.String);
            longUrl.Value = "http://example.com/?q=\"caf\u00e9\"\\";
            root.Children.Add("longUrl", longUrl);
            Assert.Equal("{\"longUrl\":\"http://example.com/?q=\\\"caf\\u00e9\\\"\\\\\"}", root.Serialize());
            Assert.Equal(longUrl.Value, (string)Json.Json.Parse(root.Serialize())[0]["longUrl"]);
        }

        [Theory]
        [InlineData("{\"a\":}")]
        [InlineData("[1,2")]
        [InlineData("{\"a\":\"unterminated}")]
        [InlineData("{\"a\":tru}")]
        [InlineData("\"bad \\x escape\"")]
        public void MalformedInputThrowsAsTheCallersCatch(string text)
        {
            // Each input breaks a different rule: a missing value, an unclosed array, an unclosed
            // string, a bad literal and an unknown escape. ThrowsAny accepts FormatException or
            // any subclass.
            Assert.ThrowsAny<FormatException>(() => Json.Json.Parse(text));
        }

        [Fact]
        public void StatusesReplyWithAMalformedStatusKeepsTheOthers()
        {
            // The first element has only id_str, so it is skipped, while the full status after it
            // is still returned.
            JsonObject json = Json.Json.Parse("[{\"id_str\":\"1\"}," + StatusReply.Substring(1))[0];
            Dictionary<long, TwitterStatus> statuses = new Dictionary<long, TwitterStatus>();
            Assert.Equal(new[] { 123456789012345678L }, Twitter.JsonParseStatuses(json, statuses, new Dictionary<long, TwitterUser>()));
        }
    }
}
