/*
 * Feeds the UI with one auction session: raw fields plus read-only computed properties that turn
 * the BiddingState string, SessionDate, ItemCount and location fields into label text and a
 * Xamarin.Forms Color. The computed properties keep no state and recompute on every read, so each
 * one reflects the latest values assigned to the properties it reads. BiddingState is matched as
 * exact, case-sensitive text, so any value not listed, including null, takes the default branch of
 * each switch.
 */
using caldaZo.Common.library.utility;
using System;
using Xamarin.Forms;

namespace caldaZo.Common.library.models.pub
{
    public class AuctionSessionPublicMinimal
    {
        public Int32 AuctionID { get; set; }
        public String AuctionTitle { get; set; }
        public Int32 SessionID { get; set; }
        public String SessionTitle { get; set; }
        public DateTime DateUpdated { get; set; }
        public DateTime SessionDate { get; set; }
        /// <summary>
        /// A raw long count of milliseconds; nothing here converts it to a TimeSpan or a label.
        /// </summary>
        public long TimedSessionEstimatedMillisecondsRemaining { get; set; }
        /// <summary>
        /// Falls back to a padded dash placeholder when CategoryName is null, empty or whitespace
        /// only, so the UI never shows a blank category.
        /// </summary>
        public String CategoryNameCustom
        {
            get
            {
                if (String.IsNullOrWhiteSpace(CategoryName))
                {
                    return "  --  ";
                }

                return CategoryName;
            }
        }

        public Boolean Demo { get; set; }

        /// <summary>
        /// Plain text, not an enum, so a misspelt or new state name silently falls into the default
        /// branches below.
        /// </summary>
        public String BiddingState { get; set; }

        public Boolean Concluded { get; set; }

        public Boolean LiveSwitch { get; set; }

        public Int32 ItemCount { get; set; }

        public Boolean CustomThumbnail { get; set; }
        public String CategoryName { get; set; }

        public String ImageUrl { get; set; }

        /// <summary>
        /// Concatenates the count with a fixed suffix, e.g. ItemCount 12 gives "12 Items".
        /// </summary>
        public String TotalItemCountLabel
        {
            get
            {
                return ItemCount.ToString() + " Items";
            }
        }

        public Boolean DisableLiveBidding { get; set; }
        public Boolean AllowAbsenteeBidding { get; set; }
        public Boolean AllowSilentBidding { get; set; }
        public Boolean AllowLiveBidding { get; set; }

        public String Address { get; set; }
        public String City { get; set; }
        public String Province { get; set; }
        public String Country { get; set; }
        public String PostalCode { get; set; }

        public Int32 AuctioneerID { get; set; }
        public String AuctioneerName { get; set; }
        public Int32 OnPage { get; set; }

        public Int32 BidderID { get; set; }

        public Boolean ShowWinningBidOnlyIfSignedIn { get; set; }

        /// <summary>
        /// Maps BiddingState text to a short status; "SilentBidding", null or any unlisted value
        /// ends in the default and shows "View Lots".
        /// </summary>
        public String BiddingStatusLabel
        {
            get
            {
                switch (BiddingState)
                {
                    case "NoBidding":
                        return "Bidding N/A";

                    case "Finished":
                        return "Finished";

                    case "PreLiveBiddingOnly":
                        return "Upcoming";

                    case "BiddingLocked":
                        return "Paused";

                    case "LiveBidding":
                    case "LiveBiddingOnly":
                        return "Live";

                    case "TimedBidding":
                    case "PreLiveBidding":
                    default:
                        return "View Lots";
                }
            }
        }

        /// <summary>
        /// Red for the four listed states and blue for everything else, using hex strings from
        /// resources.Constants; "LiveBidding" is red while "LiveBiddingOnly" falls to blue.
        /// </summary>
        public Color BiddingStatusColor
        {
            get
            {
                switch (BiddingState)
                {
                    case "BiddingLocked":
                    case "NoBidding":
                    case "Finished":
                    case "LiveBidding":
                        return Color.FromHex(resources.Constants.Color_Red);

                    case "PreLiveBiddingOnly":
                    case "TimedBidding":
                    case "PreLiveBidding":
                    case "LiveBiddingOnly":
                    default:
                        return Color.FromHex(resources.Constants.Color_Blue);
                }
            }
        }

        public String BiddingDate
        {
            get
            {
                // SpecifyKind relabels SessionDate as UTC without shifting it, whatever Kind it
                // arrived with, and ConvertTime then moves it to the device's zone, e.g. 14:30 on
                // a device at UTC-5 becomes 9:30 local.
                DateTime sessionDateLocal = TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(SessionDate, DateTimeKind.Utc), TimeZoneInfo.Local);

                switch (BiddingState)
                {
                    case "TimedBidding":
                    case "SilentBidding":
                    case "PreLiveBidding":
                    case "PreLiveBiddingOnly":
                    case "LiveBidding":
                    case "LiveBiddingOnly":
                        {
                            int day = sessionDateLocal.Day;
                            // Month name plus two-digit day in the current culture, followed by
                            // the suffix Util.GetDaySuffix returns for the local day number.
                            return sessionDateLocal.ToString("MMMM dd") + Util.GetDaySuffix(day);
                        }
                }

                // Builds the same text as the listed cases, so every BiddingState value yields the
                // identical date format.
                int day2 = sessionDateLocal.Day;
                return sessionDateLocal.ToString("MMMM dd") + Util.GetDaySuffix(day2);
            }
        }

        public String BiddingTime
        {
            get
            {
                // Same UTC-to-local conversion as BiddingDate, so the hour shown depends on the
                // device's time zone.
                DateTime sessionDateLocal = TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(SessionDate, DateTimeKind.Utc), TimeZoneInfo.Local);

                switch (BiddingState)
                {
                    case "TimedBidding":
                    case "SilentBidding":
                    case "PreLiveBidding":
                    case "PreLiveBiddingOnly":
                    case "LiveBidding":
                    case "LiveBiddingOnly":
                        {
                            return sessionDateLocal.ToString("h:mm tt");
                        }
                }

                // "h:mm tt" gives a 12-hour time with no leading zero, e.g. 9:30 AM; the AM/PM
                // text comes from the current culture.
                return sessionDateLocal.ToString("h:mm tt");
            }
        }

        public String BiddingDateTime
        {
            get
            {
                // Combines the date and time formats above in one string but without the day
                // suffix; every branch returns the same text.
                DateTime sessionDateLocal = TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(SessionDate, DateTimeKind.Utc), TimeZoneInfo.Local);

                switch (BiddingState)
                {
                    case "TimedBidding":
                    case "SilentBidding":
                    case "PreLiveBidding":
                    case "PreLiveBiddingOnly":
                    case "LiveBidding":
                    case "LiveBiddingOnly":
                        {
                            return sessionDateLocal.ToString("MMMM dd h:mm tt");
                        }
                }

                return sessionDateLocal.ToString("MMMM dd h:mm tt");
            }
        }

        /// <summary>
        /// Shows the placeholder when either Province or Country is blank, so a province never
        /// appears alone; otherwise e.g. "Ontario, Canada".
        /// </summary>
        public String Locationlabel
        {
            get
            {
                if (String.IsNullOrWhiteSpace(Province) || String.IsNullOrWhiteSpace(Country))
                {
                    return "  --  ";
                }
                return Province + ", " + Country;
            }
        }
    }
}
