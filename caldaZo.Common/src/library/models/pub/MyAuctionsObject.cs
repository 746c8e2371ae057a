using System.Collections.Generic;

namespace caldaZo.Common.library.models.pub
{
    /// <summary>
    /// One page of the signed-in user's auctions. PaginationCount is the total number of sessions
    /// over all pages, not the count on this page.
    /// </summary>
    public class MyAuctionsObject
    {
        public List<AuctionSessionPublicMinimal> AuctionsList { get; set; }
        public int PaginationCount { get; set; }
    }
}
