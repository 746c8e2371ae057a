/*
 * A flat model of everything one item page shows: item, session, auction, auctioneer, location,
 * current-bid and display settings, plus lists of media, grouped items, neighbouring items,
 * categories, premiums, increments, taxes and payment method names. The Winning* properties are
 * write-only; each one folds its value into the matching Current* property, so a winning result
 * can be loaded over a current one. For username, amount and premium, only a non-blank or positive
 * value replaces what is already there. The paddle, takes-all and choice-count setters overwrite
 * every time, so the last assignment decides their final value.
 */
using System;
using System.Collections.Generic;
using caldaZo.Common.library.models.pub;

namespace caldaZo.Common.library.models
{
    public class ItemPage
    {
        public DateTime DateUpdated { get; set; }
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

        public int Quantity { get; set; }
        public decimal? LowEstimate { get; set; }
        public decimal? HighEstimate { get; set; }
        public int ImageCount { get; set; }

        public int CategoryID { get; set; }
        public string CategoryName { get; set; }
        public int? ParentCategoryID { get; set; }
        public string ParentCategoryName { get; set; }

        public string CurrentBidderUsername { get; set; }
        public int? CurrentBidderPaddle { get; set; }
        public decimal? CurrentBidAmount { get; set; }
        public decimal? CurrentBPAmount { get; set; }
        /// <summary>
        /// CurrentBidTakesAll, CurrentBidChoiceCount and CurrentBidIsWinner can also be written
        /// through the Winning* setters below, so reading them shows whichever value was assigned
        /// last.
        /// </summary>
        public bool CurrentBidTakesAll { get; set; }
        public int CurrentBidChoiceCount { get; set; }
        public bool CurrentBidIsWinner { get; set; }

        /// <summary>
        /// This property is write-only and has no backing value of its own. A null, empty or
        /// whitespace name leaves CurrentBidderUsername unchanged.
        /// </summary>
        public string WinningBidderUsername
        {
            set
            {
                //only set it if it has a value (we don't want to remove the CurrentBidderUsername)
                if (!String.IsNullOrWhiteSpace(value)) CurrentBidderUsername = value;
            }
        }
        /// <summary>
        /// Unlike the username and amount setters, this one replaces the current paddle every time.
        /// A null value fails the lifted comparison "value &gt; 0", as do 0 and negatives, so each
        /// of these sets CurrentBidderPaddle to null. For example, assigning 0 after a current
        /// paddle of 17 clears it.
        /// </summary>
        public int? WinningBidderPaddle
        {
            set { CurrentBidderPaddle = value > 0 ? value : null; }
        }
        /// <summary>
        /// Null, 0 or a negative value does nothing here, so CurrentBidIsWinner keeps its earlier
        /// value. For example, assigning 150 sets CurrentBidAmount to 150 and marks the bid as the
        /// winner.
        /// </summary>
        public decimal? WinningBidAmount
        {
            set
            {
                //only set it if it has a value (we don't want to remove the CurrentBidAmount)
                if (value > 0)
                {
                    CurrentBidAmount = value;
                    CurrentBidIsWinner = true;
                }
            }
        }
        /// <summary>
        /// This follows the same rule as WinningBidAmount, but it does not touch
        /// CurrentBidIsWinner.
        /// </summary>
        public decimal? WinningBPAmount
        {
            set
            {
                //only set it if it has a value (we don't want to remove the CurrentBPAmount)
                if (value > 0) CurrentBPAmount = value;
            }
        }
        /// <summary>
        /// The value is copied without any check, so false overwrites an earlier true.
        /// </summary>
        public bool WinningBidTakesAll
        {
            set { CurrentBidTakesAll = value; }
        }
        /// <summary>
        /// The value is copied without any check, so 0 overwrites an earlier count.
        /// </summary>
        public int WinningBidChoiceCount
        {
            set { CurrentBidChoiceCount = value; }
        }

        public int ItemCountInGroup { get; set; }
        public int ItemCountInSession { get; set; }

        public decimal StartPrice { get; set; }
        public decimal? ReservePrice { get; set; }
        public bool AllowBidding { get; set; }

        public DateTime? OpenedLive { get; set; }
        public decimal MinimumBid { get; set; }
        public DateTime SessionDate { get; set; }
        public DateTime SessionDateLocal { get; set; }
        public DateTime EstimatedTimedItemEndTime { get; set; }
        public DateTime DBDateTime { get; set; }
        public string TimeZoneName { get; set; }
        public int TimeZoneOffset { get; set; }
        public bool SessionIsPublished { get; set; }
        public bool SessionIsConcluded { get; set; }
        public bool SessionIsLive { get; set; }
        public int AuctionLiveSessionsCount { get; set; }
        public bool Demo { get; set; }
        public bool ShowWinningBidOnlyIfSignedIn { get; set; }
        public BidderPublic.ApprovalStatusType? ApprovalStatus { get; set; }
        public int Bookmarked { get; set; }
        public int ItemNotificationSubscribed { get; set; }
        public string CurrencyCode { get; set; }
        public string PreviewDetails { get; set; }
        public string ShippingDetails { get; set; }
        public string PaymentDetails { get; set; }
        public string TaxDetails { get; set; }
        public string OtherDetails { get; set; }
        public string Terms { get; set; }
        public string BiddingFineText { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public int? ProvinceLocationID { get; set; }
        public string Province { get; set; }
        public string PostalCode { get; set; }
        public int? CountryLocationID { get; set; }
        public string Country { get; set; }
        public bool ShowReserveMet { get; set; }
        public bool ShowStartPrice { get; set; }
        public bool ShowEstimates { get; set; }
        public bool ShowWinningBid { get; set; }
        public bool ShowWinningBidBuyersPremium { get; set; }
        public bool ShowLotNumber { get; set; }
        public bool ShowBidIncrements { get; set; }
        public bool AllowAbsenteeBidding { get; set; }
        public bool AllowSilentBidding { get; set; }
        public bool AllowLiveBidding { get; set; }
        public bool AllowChoice { get; set; }
        public bool AllowOffIncrementBidding { get; set; }
        public bool AllowCutBids { get; set; }
        public int AllowCutBidsLivePerLot { get; set; }
        public bool DisableLiveBiddingOnItem { get; set; }
        public bool EnableSpendingLimit { get; set; }
        public bool MaskUsernames { get; set; }
        public bool MaskAllIdentities { get; set; }
        public string AuctioneerName { get; set; }
        public string AuctioneerWebsite { get; set; }
        public string AuctioneerCity { get; set; }
        public int? AuctioneerProvinceLocationID { get; set; }
        public string AuctioneerProvince { get; set; }
        public int? AuctioneerCountryLocationID { get; set; }
        public string AuctioneerCountry { get; set; }
        public string AuctioneerPhone { get; set; }
        public DateTime AuctioneerDateUpdated { get; set; }
        public decimal? CurrentUserMaxBid { get; set; }
        public int SiteCount { get; set; }
        public string SiteCanonicalRootURL { get; set; }

        /// <summary>
        /// This list and the other lists below have no initializer and stay null until they are
        /// assigned, so code that reads them must allow for null.
        /// </summary>
        public List<ItemPage.ItemMediaUrl> MediaUrls { get; set; }
        public List<GroupedItemInfo> GroupedItems { get; set; }
        /// <summary>
        /// PrevItem and NextItem start as empty instances, with ItemID 0 and null strings, rather
        /// than null. Code that wants to know whether a neighbouring item exists therefore cannot
        /// rely on a null check.
        /// </summary>
        public AdjacentItem PrevItem { get; set; } = new AdjacentItem();
        public AdjacentItem NextItem { get; set; } = new AdjacentItem();
        public List<ItemPage.CategoryInfo> SessionCategories { get; set; }
        public List<BuyersPremium> BuyersPremiums { get; set; }
        public List<BidIncrement> BidIncrements { get; set; }
        public List<AuctionTax> Taxes { get; set; }
        public List<string> PaymentMethodNames { get; set; }

        /// <summary>
        /// One gallery entry; DisplayOrder gives its position among the item's MediaUrls.
        /// </summary>
        public class ItemMediaUrl
        {
            public string URL { get; set; }
            /// <summary>
            /// Kind of media, e.g. "image/jpeg", "video" or "youtube"; the gallery tells images
            /// from videos by what it contains.
            /// </summary>
            public string ContentType { get; set; }
            public int DisplayOrder { get; set; }
            public DateTime DateCreated { get; set; }
        }

        /// <summary>
        /// A lighter summary of another item, holding only what is needed to list it beside the
        /// current one.
        /// </summary>
        public class GroupedItemInfo
        {
            public int ItemID { get; set; }
            public int Lot { get; set; }
            public string ALot { get; set; }
            public string Title { get; set; }
            public int ImageCount { get; set; }
            public int Quantity { get; set; }
            public DateTime DateUpdated { get; set; }
        }

        /// <summary>
        /// The few fields needed to link to a neighbouring item. The default instance has ItemID 0,
        /// Lot 0 and null texts.
        /// </summary>
        public class AdjacentItem
        {
            public int ItemID { get; set; }
            public int Lot { get; set; }
            public string ALot { get; set; }
            public string Title { get; set; }
            public int ImageCount { get; set; }
            public DateTime DateUpdated { get; set; }
        }

        /// <summary>
        /// A category flattened with its parent's name only. Unlike ItemPage, this type carries no
        /// parent ID.
        /// </summary>
        public class CategoryInfo
        {
            public int CategoryID { get; set; }
            public string CategoryName { get; set; }
            public string ParentCategoryName { get; set; }
        }
    }
}
