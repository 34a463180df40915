namespace dive
{
    /// <summary>
    /// Conf.ShortenService is the index of the service in the settings.
    /// </summary>
    internal static class ShortenUrlService
    {
        public const int BitLy = 0;
        public const int GooGl = 1;
    }

    /// <summary>
    /// Shortens a URL through a service. The base class stands for no service and gives no short
    /// URL.
    /// </summary>
    internal class ShortenUrl
    {
        public virtual string GetShortenUrl(string url)
        {
            return "";
        }
    }
}
