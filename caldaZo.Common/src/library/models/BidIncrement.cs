namespace caldaZo.Common.library.models
{
    /// <summary>
    /// One row of an auction's bid increment table: bids from RangeStart up to RangeEnd go up by
    /// Increment.
    /// </summary>
    public class BidIncrement
    {
        /// <summary>
        /// Lowest amount of the range; the range includes it.
        /// </summary>
        public decimal RangeStart { get; set; }

        /// <summary>
        /// Amount where the next range starts; the range stops just below it. Null for the top
        /// range, which has no end.
        /// </summary>
        public decimal? RangeEnd { get; set; }

        public decimal Increment { get; set; }

        /// <summary>
        /// True when amount is at or above RangeStart and below RangeEnd, so with ranges 0-100 and
        /// 100-500 the amount 100 falls in the second one only.
        /// </summary>
        public bool RangeIncludes(decimal amount)
        {
            return amount >= RangeStart && (RangeEnd == null || amount < RangeEnd);
        }
    }
}
