/*
 * One page of auction sessions as deserialized from the session list endpoint, plus the total
 * number of sessions the server reports.
 */
namespace caldaZo
{
    public partial class SessionListPage
    {
        private class SessionList
        {
            public System.Collections.Generic.List<Common.library.models.pub.AuctionSessionPublicMinimal> sessions { get; set; }
            public int availableSessionsCount { get; set; }
        }
    }
}
