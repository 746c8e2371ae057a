/*
 * A session summary for lists, with computed display properties for Xamarin.Forms bindings.
 * BiddingState is a plain string, and the label and colour getters each match it against fixed
 * state names. Names they do not list, including null, fall to the default case. The date and time
 * getters treat SessionDate as UTC and convert it to the device's local time zone on every read.
 * The location and category getters put a "  --  " placeholder in place of missing parts.
 */
using System;
using caldaZo.resources;
using caldaZo.library.utility;
using Xamarin.Forms;

namespace caldaZo.library.models.pub
{
    public class AuctionSessionPublicMinimal
    {
        public int AuctionID { get; set; }
        public string AuctionTitle { get; set; }
        public int SessionID { get; set; }
        public string SessionTitle { get; set; }
        public DateTime DateUpdated { get; set; }
        public DateTime SessionDate { get; set; }
        public Int64 TimedSessionEstimatedMillisecondsRemaining { get; set; }
        public bool Demo { get; set; }
        /// <summary>
        /// A null, empty or whitespace CategoryName gives the placeholder "  --  ", with two spaces
        /// on each side; otherwise the name is returned unchanged.
        /// </summary>
        public string CategoryNameCustom
        {
            get {
                if (string.IsNullOrWhiteSpace(CategoryName))
                {
                    return "  --  ";
                }
                else
                {
                    return CategoryName;
                }
            }
        }
        public string ImageUrl { get; set; }
        /// <summary>
        /// This is compared as an exact, case-sensitive string in BiddingStatusLabel,
        /// BiddingStatusColor and the date getters.
        /// </summary>
        public string BiddingState { get; set; }
        public bool Concluded { get; set; }
        public bool LiveSwitch { get; set; }
        public int ItemCount { get; set; }
        public bool CustomThumbnail { get; set; }
        public string CategoryName { get; set; }
        /// <summary>
        /// There is no singular form, so an ItemCount of 1 gives "1 Items" and 0 gives "0 Items".
        /// </summary>
        public string TotalItemCountLabel { get { return ItemCount + " Items"; } }
        public bool DisableLiveBidding { get; set; }
        public bool AllowAbsenteeBidding { get; set; }
        public bool AllowSilentBidding { get; set; }
        public bool AllowLiveBidding { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string Province { get; set; }
        public string Country { get; set; }
        public string PostalCode { get; set; }
        public int AuctioneerID { get; set; }
        public string AuctioneerName { get; set; }
        public int BidderID { get; set; }
        public bool ShowWinningBidOnlyIfSignedIn { get; set; }
        public int OnPage { get; set; }
        /// <summary>
        /// Timed, silent and pre-live bidding share the default branch with any unknown or null
        /// state. All of them show "View Lots".
        /// </summary>
        public string BiddingStatusLabel
        {
            get
            {
                string ret;
                switch (this.BiddingState)
                {
                    case "NoBidding":
                        ret = "Bidding N/A";
                        break;
                    case "Finished":
                        ret = "Finished";
                        break;
                    case "PreLiveBiddingOnly":
                        ret = "Upcoming";
                        break;
                    case "BiddingLocked":
                        ret = "Paused";
                        break;
                    case "LiveBidding":
                    case "LiveBiddingOnly":
                        ret = "Live";
                        break;
                    case "TimedBidding":
                    case "SilentBidding":
                    case "PreLiveBidding":
                    default:
                        ret = "View Lots";
                        break;
                }
                return ret;
            }
        }
        /// <summary>
        /// The colour grouping differs from the label grouping. "LiveBidding" is red, while
        /// "LiveBiddingOnly", which also shows "Live", falls to blue with the default case.
        /// </summary>
        public Color BiddingStatusColor
        {
            get
            {
                Color ret;
                switch (this.BiddingState)
                {
                    case "BiddingLocked":
                    case "NoBidding":
                    case "Finished":
                    case "LiveBidding":
                        ret = Color.FromHex(Constants.Color_Red);
                        break;
                    case "PreLiveBiddingOnly":
                    case "TimedBidding":
                    case "SilentBidding":
                    case "PreLiveBidding":
                    case "LiveBiddingOnly":
                    default:
                        ret = Color.FromHex(Constants.Color_Blue);
                        break;
                }
                return ret;
            }
        }
        /// <summary>
        /// Every case returns the same format, so the bidding state does not change the result. The
        /// day and its suffix come from the converted local time, so the shown day can differ from
        /// the UTC day near midnight.
        /// </summary>
        public string BiddingDate
        {
            get
            {
                // SpecifyKind relabels the value as UTC without changing its clock reading.
                // ConvertTime then shifts it by the device's own offset.
                var estTime = DateTime.SpecifyKind(SessionDate, DateTimeKind.Utc);
                DateTime localTime = TimeZoneInfo.ConvertTime(estTime, TimeZoneInfo.Local);
                switch (this.BiddingState)
                {
                    case "TimedBidding":
                    case "SilentBidding":
                    case "PreLiveBidding":
                    case "PreLiveBiddingOnly":
                    case "LiveBidding":
                    case "LiveBiddingOnly":
                        // "MMMM dd" gives the full month name and a two-digit day, formatted with
                        // the current culture. Util.GetDaySuffix then adds its text for that day
                        // number.
                        return localTime.ToString("MMMM dd") + Util.GetDaySuffix(localTime.Day);
                    default:
                        return localTime.ToString("MMMM dd") + Util.GetDaySuffix(localTime.Day);
                }
            }
        }
        /// <summary>
        /// As in BiddingDate, the state does not affect the output. "h:mm tt" gives a 12-hour time
        /// with no leading zero on the hour and the culture's AM/PM designator.
        /// </summary>
        public string BiddingTime
        {
            get
            {

                var estTime = DateTime.SpecifyKind(SessionDate, DateTimeKind.Utc);
                DateTime localTime = TimeZoneInfo.ConvertTime(estTime, TimeZoneInfo.Local);
                switch (this.BiddingState)
                {
                    case "TimedBidding":
                    case "SilentBidding":
                    case "PreLiveBidding":
                    case "PreLiveBiddingOnly":
                    case "LiveBidding":
                    case "LiveBiddingOnly":
                        return localTime.ToString("h:mm tt");
                    default:
                        return localTime.ToString("h:mm tt");
                }
            }
        }
        /// <summary>
        /// This combines the month, day and 12-hour time in one format. Unlike BiddingDate, it adds
        /// no day suffix.
        /// </summary>
        public string BiddingDateTime
        {
            get
            {

                var estTime = DateTime.SpecifyKind(SessionDate, DateTimeKind.Utc);
                DateTime localTime = TimeZoneInfo.ConvertTime(estTime, TimeZoneInfo.Local);
                switch (this.BiddingState)
                {
                    case "TimedBidding":
                    case "SilentBidding":
                    case "PreLiveBidding":
                    case "PreLiveBiddingOnly":
                    case "LiveBidding":
                    case "LiveBiddingOnly":
                        return localTime.ToString("MMMM dd h:mm tt");
                    default:
                        return localTime.ToString("MMMM dd h:mm tt");
                }
            }
        }
        /// <summary>
        /// Both Province and Country must be non-blank; if either is missing, the whole label is
        /// the placeholder. City and the street address are not used.
        /// </summary>
        public string Locationlabel
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.Province) || string.IsNullOrWhiteSpace(this.Country))
                {
                    return "  --  ";
                }
                else
                {
                    return this.Province + ", " + this.Country;
                }
            }
        }
        
    }
}
