namespace caldaZo.Common.library.models
{
    /// <summary>
    /// Holder of BiddingStateType. Session rows carry the state as a member name
    /// (AuctionSessionPublicMinimal.BiddingState) that callers turn into this enum with Enum.Parse,
    /// so the names must match the ones the server sends.
    /// </summary>
    public class BiddingState
    {
        public enum BiddingStateType
        {
            NoBidding,
            PreLiveBidding,
            PreLiveBiddingOnly,
            TimedBidding,
            SilentBidding,
            LiveBidding,
            LiveBiddingOnly,
            BiddingLocked,
            Finished
        }
    }
}
