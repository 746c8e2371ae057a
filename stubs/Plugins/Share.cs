// Stand-in for Plugin.Share (the Share plugin, not served here): on a phone it opens a URL in the
// system browser; here the URL is written to the console and kept in CrossShare.Opened.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Share.Abstractions;

namespace Plugin.Share.Abstractions
{
    /// <summary>
    /// How the browser shows the page. The app sets none of them.
    /// </summary>
    public class BrowserOptions
    {
    }

    public interface IShare
    {
        /// <summary>
        /// Opens <paramref name="url"/> in the system browser. Returns whether it opened.
        /// </summary>
        Task<bool> OpenBrowser(string url, BrowserOptions options = null);
    }
}

namespace Plugin.Share
{
    public static class CrossShare
    {
        private static readonly IShare implementation = new ShareImplementation();

        /// <summary>
        /// Whether this platform can share and open a browser.
        /// </summary>
        public static bool IsSupported => true;

        public static IShare Current => implementation;

        /// <summary>
        /// Every URL opened in the browser so far, oldest first.
        /// </summary>
        public static List<string> Opened { get; } = new List<string>();
    }

    internal class ShareImplementation : IShare
    {
        public Task<bool> OpenBrowser(string url, BrowserOptions options = null)
        {
            lock (CrossShare.Opened)
            {
                CrossShare.Opened.Add(url);
            }
            Console.WriteLine($"[browser] {url}");
            return Task.FromResult(true);
        }
    }
}
