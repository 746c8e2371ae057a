/*
 * Gathers what an item page shows about one lot and its session, auction and auctioneer into a
 * single object of settable properties. Only a few members compute anything. NextItem and PrevItem
 * find this item's ItemID in NextPrevData's compact list and return its neighbours. Three
 * pre-auction members derive a window that ends at the session start and opens PreAuctionPeriod
 * seconds earlier. These computed members read ItemID, NextPrevData, PreAuctionPeriod, SessionDate
 * and SessionDateLocal on every access, so they should be read only after those properties are
 * set.
 */
using System;
using System.Collections.Generic;

namespace caldaZo.Common.library.models.pub
{
    public class ItemPagePublic
    {
        public DateTime DateUpdated { get; set; }

        /// <summary>
        /// Key used by NextItem and PrevItem to locate this item inside NextPrevData.CompactItems.
        /// </summary>
        public int ItemID { get; set; }

        public int ItemGroupID { get; set; }

        public int AuctionSessionID { get; set; }

        public int AuctionID { get; set; }

        public int AuctioneerID { get; set; }

        public int Lot { get; set; }

        public string ALot { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string SessionTitle { get; set; }

        public string AuctionTitle { get; set; }

        public List<ItemListerPublic> SharedOrderIndexItems { get; set; }

        /// <summary>
        /// Ordered compact list of items that NextItem and PrevItem walk; when it is null, both
        /// return null.
        /// </summary>
        public SessionDetails.CompactItemList NextPrevData { get; set; }

        /// <summary>
        /// Returns the entry just after this item in NextPrevData.CompactItems, or null when this
        /// item is last or the list is empty.
        /// </summary>
        public SessionDetails.CompactItem NextItem { 
            get
            {
                if (NextPrevData != null)
                {
                    // FindIndex yields -1 when no entry has this ItemID, so the sum becomes 0 and
                    // the first entry is returned; for example, with three entries and this item
                    // at position 1, index is 2 and the third entry comes back.
                    var index = NextPrevData.CompactItems.FindIndex(CompactItem => CompactItem.ItemID == ItemID) + 1;

                    // Guards the end of the list: with three entries and this item at position 2,
                    // index is 3, which exceeds Count - 1 = 2, so null is returned instead of
                    // indexing out of range.
                    if (index > (NextPrevData.CompactItems.Count - 1))
                        return null;

                    return NextPrevData.CompactItems[index];
                }

                return null;
            }
        }

        /// <summary>
        /// Returns the entry just before this item in NextPrevData.CompactItems, or null when this
        /// item is first or not in the list.
        /// </summary>
        public SessionDetails.CompactItem PrevItem { 
            get
            {
                if (NextPrevData != null)
                {
                    // When no entry has this ItemID, FindIndex gives -1, so index becomes -2; that
                    // fails the check below and the getter returns null.
                    var index = NextPrevData.CompactItems.FindIndex(CompactItem => CompactItem.ItemID == ItemID) - 1;

                    if (index < 0)
                        return null;

                    // Repeats the same search, so the position read here equals index, which has
                    // already been checked to be at least 0.
                    return NextPrevData.CompactItems[NextPrevData.CompactItems.FindIndex(CompactItem => CompactItem.ItemID == ItemID) - 1];
                }

                return null;
            }
        }

        public int Quantity { get; set; }

        public decimal? LowEstimate { get; set; }

        public decimal? HighEstimate { get; set; }

        public int ImageCount { get; set; }

        public int CategoryID { get; set; }

        public string CategoryName { get; set; }

        public int? ParentCategoryID { get; set; }

        public string ParentCategoryName { get; set; }

        public string CurrentBidderUsername { get; set; }

        public string CurrentBidderPaddle { get; set; }

        public decimal? CurrentBidAmount { get; set; }

        public decimal? CurrentBPAmount { get; set; }

        public bool CurrentBidTakesAll { get; set; }

        public int CurrentBidChoiceCount { get; set; }

        public bool CurrentBidIsWinner { get; set; }

        public int ItemCountInGroup { get; set; }

        public int ItemCountInSession { get; set; }

        public decimal StartPrice { get; set; }

        public decimal? ReservePrice { get; set; }

        public DateTime? OpenedLive { get; set; }

        public decimal MinimumBid { get; set; }

        public bool ShowLotNumber { get; set; }

        public bool ShowBidIncrements { get; set; }

        public bool AllowChoice { get; set; }

        public bool AllowOffIncrementBidding { get; set; }

        public bool AllowCutBids { get; set; }

        public bool DisableLiveBiddingOnItem { get; set; }

        public decimal? SpendingLimitRemaining { get; set; }

        public bool ShowWinningBidOnlyIfSignedIn { get; set; }

        public bool ShowWinningBidBPCombined { get; set; }

        public bool ShowWinningBid { get; set; }

        public bool ShowSystemBidderBP { get; set; }

        public bool ShowWinningBidBuyersPremium { get; set; }

        public bool MaskAllIdentities { get; set; }

        public bool MaskUsernames { get; set; }

        public bool PreAuctionPeriodHidesItems { get; set; }

        /// <summary>
        /// Length of the pre-auction window in seconds, as the getters below pass it to AddSeconds;
        /// null means no window is defined.
        /// </summary>
        public int? PreAuctionPeriod { get; set; }

        /// <summary>
        /// Tri-state flag: null when no window is defined, true when the current UTC time falls in
        /// the half-open range [SessionDate - PreAuctionPeriod seconds, SessionDate), and false
        /// otherwise.
        /// </summary>
        public bool? isPreAuctionPeriod { 
            get
            {
                if (PreAuctionPeriod == null)
                    return null;

                // The comparison uses DateTime.UtcNow, so this result is meaningful only when
                // SessionDate holds a UTC time.
                var currentTime = DateTime.UtcNow;
                // Moves the session start back by the period; for example, with PreAuctionPeriod
                // 3600 and SessionDate 12:00, the window opens at 11:00. The int cast is reached
                // only after the null check above.
                var preSessionDate = SessionDate.AddSeconds(((Double)((int)PreAuctionPeriod))*(-1));

                // The start is inclusive and the session start exclusive, so at exactly 11:00 the
                // result is true, and at 12:00 it is false.
                if ((currentTime.CompareTo(preSessionDate) >= 0) && (currentTime.CompareTo(SessionDate) < 0))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// True only while the current UTC time is still earlier than the window's start. Unlike
        /// isPreAuctionPeriod, this returns false rather than null when no period is set, so
        /// callers cannot tell "no window" apart from "already past the start".
        /// </summary>
        public bool? isNowBeforePreAuctionPeriod
        {
            get
            {
                if (PreAuctionPeriod == null)
                    return false;

                var currentTime = DateTime.UtcNow;
                var preSessionDate = SessionDate.AddSeconds(((Double)((int)PreAuctionPeriod)) * (-1));

                if (currentTime.CompareTo(preSessionDate) < 0)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Start of the pre-auction window in the session's local time; for example, with
        /// PreAuctionPeriod 1800 and SessionDateLocal 19:00, the result is 18:30.
        /// </summary>
        public DateTime PreAuctionPeriodDate
        {
            get
            {
                // A null period is read as 0, so without a window the result is SessionDateLocal
                // itself.
                var preAuctionPeriod = ((Double)PreAuctionPeriod.GetValueOrDefault()) * -1;
                return SessionDateLocal.AddSeconds(preAuctionPeriod);
            }
        }

        public bool MaskAllItemsAsUndisclosed { get; set; }

        public bool MaskUnsoldItemsAsUndisclosed { get; set; }

        /// <summary>
        /// Session start that the window checks compare against DateTime.UtcNow; SessionDateLocal
        /// is used only for PreAuctionPeriodDate.
        /// </summary>
        public DateTime SessionDate { get; set; }

        public DateTime SessionDateLocal { get; set; }

        public long ItemMillisecondsRemaining { get; set; }

        public string TimeZoneName { get; set; }

        public int TimeZoneOffset { get; set; }

        public bool SessionIsConcluded { get; set; }

        public bool SessionIsLive { get; set; }

        public int AuctionLiveSessionsCount { get; set; }

        public bool Demo { get; set; }

        public BidderPublic.ApprovalStatusType? ApprovalStatus { get; set; }

        public int Bookmarked { get; set; }

        public int ItemNotificationSubscribed { get; set; }

        public string CurrencyCode { get; set; }

        public string AuctioneerName { get; set; }

        public string AuctioneerWebsite { get; set; }

        public string AuctioneerCity { get; set; }

        public int? AuctioneerProvinceLocationID { get; set; }

        public string AuctioneerProvince { get; set; }

        public int? AuctioneerCountryLocationID { get; set; }

        public string AuctioneerCountry { get; set; }

        public string AuctioneerPhone { get; set; }

        public DateTime AuctioneerDateUpdated { get; set; } 

        public string PreviewDetails { get; set; }

        public string ShippingDetails { get; set; }

        public string PaymentDetails { get; set; }

        public string TaxDetails { get; set; }

        public string OtherDetails { get; set; }

        public string Terms { get; set; }

        public string BiddingFineText { get; set; }

        public int TimedInterval { get; set; }

        public int TimedExtension { get; set; }

        public int TimedExtendIfWithin { get; set; }

        public int TimedNumberOfExtensions { get; set; }

        public string Address { get; set; }

        public string City { get; set; }

        public int? ProvinceLocationID { get; set; }

        public string Province { get; set; }

        public string PostalCode { get; set; }

        public int? CountryLocationID { get; set; }

        public string Country { get; set; }

        public decimal? CurrentUserMaxBid { get; set; }

        public string ItemCanonicalURL { get; set; }

        public List<ItemPage.ItemMediaUrl> MediaUrls { get; set; }

        public List<ItemPage.GroupedItemInfo> GroupedItems { get; set; }

        public List<ItemPage.CategoryInfo> SessionCategories { get; set; }

        public List<BuyersPremium> BuyersPremiums { get; set; }

        public List<BidIncrement> BidIncrements { get; set; }

        public List<AuctionTax> Taxes { get; set; }

        public List<string> PaymentMethodNames { get; set; }

        public bool AllowPreBidding { get; set; }

        public bool SilentPreBidding { get; set; }

        public bool SessionHasLiveBidding { get; set; }

        public string BiddingState { get; set; }

        public string AlternateBiddingWebsite { get; set; }

        public string FeeName { get; set; }

        public decimal? FeeAmount { get; set; }
    }
}
