using caldaZo.Common.library.logic;
using caldaZo.Common.library.utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;

namespace caldaZo.Common.library.models.pub
{
    /// <summary>
    /// One item row of the item lists (session items, search, bookmarked, subscribed and my items).
    /// The cells bind to it by property name, so it raises PropertyChanged for the values that
    /// change while a row is shown: the gallery position, the countdown and a refresh through
    /// Update.
    /// </summary>
    public class ItemListerPublic : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private int _currentImage = 1;
        private long _timedItemMillisecondsRemaining;
        private string _timedItemMillisecondsRemainingFormatted;

        public int ItemID { get; set; }
        public int ItemGroupID { get; set; }
        public int AuctionID { get; set; }
        public DateTime DateUpdated { get; set; }
        public int Lot { get; set; }
        public string ALot { get; set; }
        public string Title { get; set; }
        public int ImageCount { get; set; }

        /// <summary>
        /// May be null. Media entries come before the numbered images in the row's gallery.
        /// </summary>
        public List<ItemPage.ItemMediaUrl> MediaUrls { get; set; }

        public decimal? CurrentBidAmount { get; set; }
        public decimal? UsersMaxBidAmount { get; set; }
        public decimal? MinimumBidAmount { get; set; }

        /// <summary>
        /// Set once the item is sold; bidding on it is over.
        /// </summary>
        public decimal? WinningBidAmount { get; set; }

        /// <summary>
        /// Above zero (the item's ID) when the user bookmarked the item, 0 when not.
        /// </summary>
        public int ItemBookmarked { get; set; }

        /// <summary>
        /// Above zero (the item's ID) when the user gets lot-closing alerts for the item, 0 when not.
        /// </summary>
        public int ItemNotificationSubscribed { get; set; }

        public bool SessionIsLive { get; set; }
        public bool SessionIsConcluded { get; set; }

        /// <summary>
        /// Time left on a timed item. The list pages count it down every tick.
        /// </summary>
        public long TimedItemMillisecondsRemaining
        {
            get { return _timedItemMillisecondsRemaining; }
            set
            {
                _timedItemMillisecondsRemaining = value;
                OnPropertyChanged(nameof(TimedItemMillisecondsRemaining), nameof(IsCountDownTimerLabelVisible));
            }
        }

        /// <summary>
        /// The countdown text, set by the list pages on each tick.
        /// </summary>
        public string TimedItemMillisecondsRemainingFormatted
        {
            get { return _timedItemMillisecondsRemainingFormatted; }
            set
            {
                _timedItemMillisecondsRemainingFormatted = value;
                OnPropertyChanged(nameof(TimedItemMillisecondsRemainingFormatted));
            }
        }

        // Not in the item's own data: the list pages copy these from the session or set them.
        public BidderPublic.ApprovalStatusType? BidderApprovalStatus { get; set; }
        public int OnPage { get; set; }

        /// <summary>
        /// Seconds before SessionDate (UTC) when bidding opens; null when there is no pre-auction
        /// period.
        /// </summary>
        public int? PreAuctionPeriod { get; set; }
        public bool PreAuctionPeriodHidesItems { get; set; }
        public DateTime SessionDate { get; set; }
        public pages.MyItemsPage.RegistrantFilterMode FilterMode { get; set; }

        /// <summary>
        /// Position in the row's gallery, counted from 1: the MediaUrls entries first, then the
        /// numbered images 1..ImageCount.
        /// </summary>
        public int CurrentImage
        {
            get { return _currentImage; }
            set
            {
                _currentImage = value;
                OnPropertyChanged(nameof(CurrentImage), nameof(ImageUrl), nameof(LeftArrowImageUrl), nameof(RightArrowImageUrl));
            }
        }

        public string LotNumber
        {
            get { return "Lot " + Lot + ALot; }
        }

        /// <summary>
        /// The image at CurrentImage; with no media and no images, the no-image picture.
        /// </summary>
        public string ImageUrl
        {
            get
            {
                int mediaCount = MediaUrls?.Count ?? 0;

                if (CurrentImage <= mediaCount)
                    return Util.GetImageUrl(MediaUrls[CurrentImage - 1].URL, MediaUrls[CurrentImage - 1].DateCreated);

                if (ImageCount > 0)
                    return Util.GetImageUrl(AuctionID, ItemID, CurrentImage - mediaCount, DateUpdated);

                return resources.Endpoints.Url_ItemNoImage.Replace("{{UrlMedia}}", Settings.UrlMedia);
            }
        }

        /// <summary>
        /// Black while the arrow can still move, grey at either end of the gallery.
        /// </summary>
        public string LeftArrowImageUrl
        {
            get { return CurrentImage > 1 ? "arrow_left_black.png" : "arrow_left_grey.png"; }
        }

        public string RightArrowImageUrl
        {
            get { return CurrentImage < (MediaUrls?.Count ?? 0) + ImageCount ? "arrow_right_black.png" : "arrow_right_grey.png"; }
        }

        public string BookmarkUrl
        {
            get { return ItemBookmarked > 0 ? "bookmarked.png" : "bookmark.png"; }
        }

        public string SubscribeUrl
        {
            get { return ItemNotificationSubscribed > 0 ? "ic_speaker_phone_subbed.png" : "ic_speaker_phone.png"; }
        }

        /// <summary>
        /// The countdown shows only for a timed item with time left, in a session neither live nor
        /// concluded, that is not sold yet.
        /// </summary>
        public bool IsCountDownTimerLabelVisible
        {
            get { return TimedItemMillisecondsRemaining > 0 && !SessionIsLive && !SessionIsConcluded && !WinningBidAmount.HasValue; }
        }

        /// <summary>
        /// Bids can be placed from the list while the session is neither live nor concluded, the
        /// item is not sold, and the pre-auction period (when there is one) has begun.
        /// </summary>
        public bool IsBidButtonVisible
        {
            get
            {
                bool isNowBeforePreAuctionPeriod = PreAuctionPeriod != null && DateTime.UtcNow < SessionDate.AddSeconds(-(double)PreAuctionPeriod.Value);

                return !SessionIsLive && !SessionIsConcluded && !WinningBidAmount.HasValue && !isNowBeforePreAuctionPeriod;
            }
        }

        /// <summary>
        /// The bid line of a list row: the sold price, a concluded notice with the last high bid,
        /// the current bid, or "No Bids Yet".
        /// </summary>
        public string CurrentBidAmountText
        {
            get
            {
                if (WinningBidAmount.HasValue)
                    return "Sold For: " + Format.Currency(WinningBidAmount.Value);

                if (SessionIsConcluded)
                    return "Bidding Over" + (CurrentBidAmount.HasValue ? "\nHigh Bid: " + Format.Currency(CurrentBidAmount.Value) : "");

                if (CurrentBidAmount.HasValue)
                    return "Current Bid: " + Format.Currency(CurrentBidAmount.Value);

                return "No Bids Yet";
            }
        }

        /// <summary>
        /// Red once bidding on the item is over, blue while it is open, as on the item page.
        /// </summary>
        public Color CurrentBidTextColor
        {
            get { return Color.FromHex(WinningBidAmount.HasValue || SessionIsConcluded ? resources.Constants.Color_Red : resources.Constants.Color_Blue); }
        }

        /// <summary>
        /// The final price on a won or lost item of My Items; empty when it was not sold.
        /// </summary>
        public string CurrentBidAmountLabel
        {
            get { return WinningBidAmount.HasValue ? "Sold For: " + Format.Currency(WinningBidAmount.Value) : ""; }
        }

        /// <summary>
        /// Green for items the user is winning or won, red for items being lost or lost.
        /// </summary>
        public Color GetStatusLabelTextColor
        {
            get
            {
                switch (FilterMode)
                {
                    case pages.MyItemsPage.RegistrantFilterMode.WINNING:
                    case pages.MyItemsPage.RegistrantFilterMode.WON:
                        return Color.FromHex(resources.Constants.Color_Green);

                    case pages.MyItemsPage.RegistrantFilterMode.LOSING:
                    case pages.MyItemsPage.RegistrantFilterMode.LOST:
                        return Color.FromHex(resources.Constants.Color_Red);

                    default:
                        return Color.Black;
                }
            }
        }

        /// <summary>
        /// Takes the figures that change while a list is shown (bids, sale, bookmark and alert
        /// state, session state, time left) from a refreshed copy of the same item and tells the
        /// bound row. The rest, including what the page set and the gallery position, is kept.
        /// </summary>
        public void Update(ItemListerPublic item)
        {
            CurrentBidAmount = item.CurrentBidAmount;
            UsersMaxBidAmount = item.UsersMaxBidAmount;
            MinimumBidAmount = item.MinimumBidAmount;
            WinningBidAmount = item.WinningBidAmount;
            ItemBookmarked = item.ItemBookmarked;
            ItemNotificationSubscribed = item.ItemNotificationSubscribed;
            SessionIsLive = item.SessionIsLive;
            SessionIsConcluded = item.SessionIsConcluded;
            TimedItemMillisecondsRemaining = item.TimedItemMillisecondsRemaining;

            OnPropertyChanged(nameof(BookmarkUrl), nameof(SubscribeUrl), nameof(IsBidButtonVisible), nameof(CurrentBidAmountText),
                nameof(CurrentBidTextColor), nameof(CurrentBidAmountLabel));
        }

        private void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (var propertyName in propertyNames)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
