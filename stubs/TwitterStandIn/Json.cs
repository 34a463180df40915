// Stand-in part: the JSON of the API's objects, with the fields the client reads.
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace TwitterStandIn;

public static class Json
{
    public static string Date(DateTime time) =>
        time.ToString("ddd MMM dd HH':'mm':'ss '+0000' yyyy", CultureInfo.InvariantCulture);

    public static string SearchDate(DateTime time) =>
        time.ToString("ddd, d MMM yyyy HH':'mm':'ss '+0000'", CultureInfo.InvariantCulture);

    public static string ImageUrl(User user) => $"http://a0.twimg.com/profile_images/{user.Id}/{user.ScreenName}_normal.png";

    public static JsonObject User(World world, User user, User viewer)
    {
        return new JsonObject
        {
            ["id"] = user.Id,
            ["id_str"] = user.Id.ToString(),
            ["name"] = user.Name,
            ["screen_name"] = user.ScreenName,
            ["location"] = user.Location,
            ["description"] = user.Description,
            ["profile_image_url"] = ImageUrl(user),
            ["url"] = string.IsNullOrEmpty(user.Url) ? null : user.Url,
            ["protected"] = user.Protected,
            ["followers_count"] = world.Users.Count(u => u.Following.Contains(user.Id)),
            ["friends_count"] = user.Following.Count,
            ["created_at"] = Date(user.CreatedAt),
            ["favourites_count"] = user.Favorites.Count,
            ["listed_count"] = world.Lists.Count(l => l.Members.Contains(user)),
            ["utc_offset"] = user.UtcOffset,
            ["time_zone"] = user.TimeZone,
            ["statuses_count"] = world.Statuses.Count(s => s.User == user),
            ["notifications"] = false,
            ["following"] = viewer != null && viewer.Following.Contains(user.Id),
        };
    }

    public static JsonObject Status(World world, Status status, User viewer)
    {
        var json = new JsonObject
        {
            ["created_at"] = Date(status.CreatedAt),
            ["id"] = status.Id,
            ["id_str"] = status.Id.ToString(),
            ["text"] = status.RetweetOf != null ? $"RT @{status.RetweetOf.User.ScreenName}: {status.RetweetOf.Text}" : status.Text,
            ["source"] = "<a href=\"http://www.example.com/standin\" rel=\"nofollow\">" + status.Source + "</a>",
            ["truncated"] = false,
            ["in_reply_to_status_id"] = status.InReplyTo?.Id,
            ["in_reply_to_status_id_str"] = status.InReplyTo?.Id.ToString(),
            ["in_reply_to_user_id"] = status.InReplyTo?.User.Id,
            ["in_reply_to_screen_name"] = status.InReplyTo?.User.ScreenName,
            ["favorited"] = viewer != null && viewer.Favorites.Contains(status.Id),
            ["user"] = User(world, status.User, viewer),
            ["geo"] = status.Geo == null ? null : new JsonObject { ["type"] = "Point", ["coordinates"] = new JsonArray(status.Geo[0], status.Geo[1]) },
            ["entities"] = Entities(status.Text, status.MediaUrl),
        };
        if (status.RetweetOf != null)
            json["retweeted_status"] = Status(world, status.RetweetOf, viewer);
        return json;
    }

    public static JsonObject Entities(string text, string mediaUrl)
    {
        var urls = new JsonArray();
        foreach (Match m in World.UrlPattern.Matches(text))
        {
            if (m.Value != mediaUrl)
                urls.Add(new JsonObject { ["url"] = m.Value, ["expanded_url"] = m.Value, ["indices"] = new JsonArray(m.Index, m.Index + m.Length) });
        }
        var mentions = new JsonArray();
        foreach (Match m in World.MentionPattern.Matches(text))
            mentions.Add(new JsonObject { ["screen_name"] = m.Groups[1].Value, ["name"] = m.Groups[1].Value, ["id_str"] = "0", ["indices"] = new JsonArray(m.Index, m.Index + m.Length) });
        var tags = new JsonArray();
        foreach (Match m in World.TagPattern.Matches(text))
            tags.Add(new JsonObject { ["text"] = m.Groups[1].Value, ["indices"] = new JsonArray(m.Index, m.Index + m.Length) });
        var entities = new JsonObject { ["urls"] = urls, ["user_mentions"] = mentions, ["hashtags"] = tags };
        if (mediaUrl != null)
        {
            int at = text.IndexOf(mediaUrl, StringComparison.Ordinal);
            entities["media"] = new JsonArray(new JsonObject
            {
                ["type"] = "photo", ["url"] = mediaUrl, ["media_url"] = mediaUrl.Replace("http://pic.twitter.com/", "http://p.twimg.com/") + ".png", ["expanded_url"] = mediaUrl,
                ["indices"] = new JsonArray(Math.Max(at, 0), Math.Max(at, 0) + mediaUrl.Length),
            });
        }
        return entities;
    }

    public static JsonObject Message(World world, Message message, User viewer)
    {
        return new JsonObject
        {
            ["id"] = message.Id,
            ["id_str"] = message.Id.ToString(),
            ["text"] = message.Text,
            ["created_at"] = Date(message.CreatedAt),
            ["sender_screen_name"] = message.Sender.ScreenName,
            ["recipient_screen_name"] = message.Recipient.ScreenName,
            ["sender"] = User(world, message.Sender, viewer),
            ["recipient"] = User(world, message.Recipient, viewer),
            ["entities"] = Entities(message.Text, null),
        };
    }

    public static JsonObject List(World world, TwitterList list, User viewer)
    {
        return new JsonObject
        {
            ["id"] = list.Id,
            ["id_str"] = list.Id.ToString(),
            ["name"] = list.Name,
            ["full_name"] = $"@{list.Owner.ScreenName}/{list.Slug}",
            ["slug"] = list.Slug,
            ["description"] = list.Description,
            ["subscriber_count"] = list.Subscribers.Count,
            ["member_count"] = list.Members.Count,
            ["uri"] = $"/{list.Owner.ScreenName}/{list.Slug}",
            ["mode"] = list.Mode,
            ["user"] = User(world, list.Owner, viewer),
        };
    }

    public static JsonObject SearchResult(Status status)
    {
        return new JsonObject
        {
            ["id"] = status.Id,
            ["id_str"] = status.Id.ToString(),
            ["created_at"] = SearchDate(status.CreatedAt),
            ["profile_image_url"] = ImageUrl(status.User),
            ["text"] = status.Text,
            ["geo"] = null,
            ["source"] = "&lt;a href=&quot;http://www.example.com/standin&quot;&gt;" + status.Source + "&lt;/a&gt;",
            ["iso_language_code"] = "en",
            ["from_user"] = status.User.ScreenName,
            ["from_user_id_str"] = status.User.Id.ToString(),
        };
    }
}
