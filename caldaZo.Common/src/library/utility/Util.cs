using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using caldaZo.Common.components.elements;
using caldaZo.Common.library.logic;
using caldaZo.Common.resources;
using Plugin.Connectivity;

namespace caldaZo.Common.library.utility
{
    /// <summary>
    /// Small helpers shared by the pages: addresses, numbers typed by the user, dates and texts.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// An address without its scheme and trailing slash, e.g.
        /// "https://www.example.com/" gives "www.example.com".
        /// </summary>
        public static string CleanUrl(string url)
        {
            return Regex.Replace(url, "^[a-zA-Z]+://", "").TrimEnd('/');
        }

        /// <summary>
        /// Reads a number the user typed, in the user's culture (group separators and a currency
        /// symbol are allowed). Text that is not a number gives defaultValue.
        /// </summary>
        public static decimal CulturedNumberToDecimal(string number, decimal defaultValue)
        {
            decimal result;
            if (decimal.TryParse(number, NumberStyles.Number | NumberStyles.AllowCurrencySymbol, CultureInfo.CurrentCulture, out result))
            {
                return result;
            }
            return defaultValue;
        }

        /// <summary>
        /// The sentence that follows a deposit note: the auctioneer's own explanation when there
        /// is one, otherwise whether the deposit is taken once or for this auction.
        /// </summary>
        public static string DepositExplanation(bool depositOnce, string depositCustomExplanation)
        {
            if (!string.IsNullOrWhiteSpace(depositCustomExplanation))
            {
                return depositCustomExplanation;
            }

            return depositOnce
                ? "This deposit is only charged once and is kept on file for this auctioneer's future auctions."
                : "This deposit is charged for this auction.";
        }

        /// <summary>
        /// The card brand from the card number's leading digits (spaces and other mask
        /// characters are ignored): "Visa", "MasterCard", "American Express", "Discover", or
        /// "Unknown".
        /// </summary>
        public static string GetCreditCardType(this string cardNumber)
        {
            string digits = new string(cardNumber.Where(char.IsDigit).ToArray());

            if (digits.StartsWith("4"))
            {
                return "Visa";
            }

            if (Regex.IsMatch(digits, "^(5[1-5]|222[1-9]|22[3-9][0-9]|2[3-6][0-9]{2}|27[01][0-9]|2720)"))
            {
                return "MasterCard";
            }

            if (Regex.IsMatch(digits, "^3[47]"))
            {
                return "American Express";
            }

            if (Regex.IsMatch(digits, "^(6011|65|64[4-9]|622(12[6-9]|1[3-9][0-9]|[2-8][0-9]{2}|9[01][0-9]|92[0-5]))"))
            {
                return "Discover";
            }

            return "Unknown";
        }

        /// <summary>
        /// The English ordinal ending for a day of the month: 1 "st", 2 "nd", 3 "rd", 11 to 13
        /// "th", 21 "st" and so on.
        /// </summary>
        public static string GetDaySuffix(int day)
        {
            if (day % 100 >= 11 && day % 100 <= 13)
            {
                return "th";
            }

            switch (day % 10)
            {
                case 1:
                    return "st";
                case 2:
                    return "nd";
                case 3:
                    return "rd";
                default:
                    return "th";
            }
        }

        /// <summary>
        /// A media image's address, with "?v=" and the creation time's ticks in hex added so a
        /// changed image is not taken from the cache.
        /// </summary>
        public static string GetImageUrl(string url, DateTime? dateCreated)
        {
            return url + (dateCreated.HasValue ? "?v=" + dateCreated.Value.Ticks.ToString("X") : "");
        }

        /// <summary>
        /// The address of an item's numbered image (full size), with "?v=" and the item's update
        /// time's ticks in hex.
        /// </summary>
        public static string GetImageUrl(int auctionID, int itemID, int imageNum, DateTime dateUpdated)
        {
            return Endpoints.Url_ItemImage.Replace("{{auctionID}}", auctionID.ToString())
                                          .Replace("{{itemID}}", itemID.ToString())
                                          .Replace("{{imageNum}}", imageNum.ToString())
                                          .Replace("{{imageSize}}", "")
                                          .Replace("{{UrlMedia}}", Settings.UrlMedia)
                + "?v=" + dateUpdated.Ticks.ToString("X");
        }

        /// <summary>
        /// The countdown text for the time left: "2d 3h 4m 5s", "3h 4m 5s", "4m 5s" or "5s", and
        /// "Any Second Now..." once no time is left (the server has not closed the lot yet).
        /// </summary>
        public static string GetTimeLeftText(long millisecondsRemaining)
        {
            if (millisecondsRemaining <= 0)
            {
                return "Any Second Now...";
            }

            TimeSpan timeLeft = TimeSpan.FromMilliseconds(millisecondsRemaining);

            if (timeLeft.Days > 0)
            {
                return $"{timeLeft.Days}d {timeLeft.Hours}h {timeLeft.Minutes}m {timeLeft.Seconds}s";
            }
            if (timeLeft.Hours > 0)
            {
                return $"{timeLeft.Hours}h {timeLeft.Minutes}m {timeLeft.Seconds}s";
            }
            if (timeLeft.Minutes > 0)
            {
                return $"{timeLeft.Minutes}m {timeLeft.Seconds}s";
            }
            return $"{timeLeft.Seconds}s";
        }

        /// <summary>
        /// The page that plays a video: a YouTube or Vimeo embed wrapped in an iframe, any other
        /// video in an html5 video element.
        /// </summary>
        public static string GetVideoHtml(string videoUrl, MediaGalleryScroller.GalleryItemType type)
        {
            if (type == MediaGalleryScroller.GalleryItemType.youtube || videoUrl.Contains("vimeo"))
            {
                return "<html><body style=\"margin:0\"><iframe width=\"100%\" height=\"100%\" src=\"" + videoUrl + "\" frameborder=\"0\" allowfullscreen></iframe></body></html>";
            }

            return "<html><body style=\"margin:0\"><video width=\"100%\" height=\"100%\" controls><source src=\"" + videoUrl + "\"></video></body></html>";
        }

        /// <summary>
        /// The address a video plays from: a YouTube link (type 1) becomes its embed address, a
        /// Vimeo link its player address; any other video keeps its address, with "?v=" and the
        /// creation time's ticks in hex when that time is given.
        /// </summary>
        public static string GetVideoLink(int type, string url, DateTime? dateCreated = null)
        {
            if (type == (int)MediaGalleryScroller.GalleryItemType.youtube)
            {
                Match youtube = Regex.Match(url, @"(?:youtu\.be/|youtube\.com/(?:watch\?(?:.*&)?v=|embed/|v/))([A-Za-z0-9_-]+)");
                return youtube.Success ? "https://www.youtube.com/embed/" + youtube.Groups[1].Value : url;
            }

            Match vimeo = Regex.Match(url, @"vimeo\.com/(?:video/)?([0-9]+)");
            if (vimeo.Success)
            {
                return "https://player.vimeo.com/video/" + vimeo.Groups[1].Value;
            }

            return url + (dateCreated.HasValue ? "?v=" + dateCreated.Value.Ticks.ToString("X") : "");
        }

        /// <summary>
        /// Whether the device has a network connection.
        /// </summary>
        public static bool IsConnectedToInternet()
        {
            return CrossConnectivity.Current.IsConnected;
        }
    }
}
