using System;
using System.Collections.Generic;
using caldaZo.Common.library.models.pub;

namespace caldaZo.Common.library.models
{
    /// <summary>
    /// availableItemsCount and totalItems are kept as given. They are not worked out from items.
    /// </summary>
    public class SessionDetails
    {
        public AuctionPublic auction { get; set; }
        public List<ItemListerPublic> items { get; set; }
        public int availableItemsCount { get; set; }
        public int totalItems { get; set; }

        /// <summary>
        /// Seconds before the session date when bidding opens; null when the session has no
        /// pre-auction period.
        /// </summary>
        public int? PreAuctionPeriod { get; set; }

        /// <summary>
        /// Whether the session's items stay hidden until the pre-auction period starts.
        /// </summary>
        public bool PreAuctionPeriodHidesItems { get; set; }

        /// <summary>
        /// The session's items in list order, so an item page can step to the previous and next
        /// item.
        /// </summary>
        public CompactItemList NextPrevData { get; set; }

        /// <summary>
        /// Null when no pre-auction period is set; otherwise whether now is still before the
        /// period starts, worked out from auction.SessionDate (UTC) minus PreAuctionPeriod seconds.
        /// </summary>
        public bool? isNowBeforePreAuctionPeriod
        {
            get
            {
                if (PreAuctionPeriod == null)
                    return null;

                return DateTime.UtcNow < auction.SessionDate.AddSeconds(-(double)PreAuctionPeriod.Value);
            }
        }

        /// <summary>
        /// When the pre-auction period starts, in the auction's own time zone
        /// (auction.SessionDateLocal minus PreAuctionPeriod seconds), for display with
        /// auction.TimeZoneName. With no period set it is SessionDateLocal itself.
        /// </summary>
        public DateTime PreAuctionPeriodDate
        {
            get
            {
                return auction.SessionDateLocal.AddSeconds(-(double)PreAuctionPeriod.GetValueOrDefault());
            }
        }

        public class CompactItemList
        {
            public List<CompactItem> CompactItems { get; set; }
        }

        public class CompactItem
        {
            public int ItemID { get; set; }
        }
    }
}
