/*
 * Holds a list of item listings with a separate total count, and per-dimension facet lists for
 * category, country, year, session type and auctioneer.
 */
using caldaZo.Common.library.models.pub;
using System.Collections.Generic;

namespace caldaZo.Common.pages
{
    class CloudsearchItems
    {
        public List<ItemListerPublic> items { get; set; }
        public int totalItems { get; set; }
    }

    class CloudsearchFilters
    {
        public List<CloudSearchNumericFacetDetail> CategoryResults { get; set; }
        public List<CloudSearchNumericFacetDetail> CountryLocationResults { get; set; }
        public List<CloudSearchNumericFacetDetail> YearResults { get; set; }
        public List<CloudSearchNumericFacetDetail> SessionTypeResults { get; set; }
        public List<CloudSearchNumericFacetDetail> AuctioneerResults { get; set; }
    }

    public class CloudSearchNumericFacetDetail
    {
        public int Value { get; set; }
        public string Name { get; set; }
        public int Count { get; set; }
        /// <summary>
        /// Display text joining name and count, for example Name "Art" with Count 12 gives "Art
        /// (12)".
        /// </summary>
        public string NameCount => Name + " (" + Count + ")";
    }
    /// <summary>
    /// Same shape as the numeric facet but with a string Value and no combined display text.
    /// </summary>
    public class CloudSearchStringFacetDetail
    {
        public string Value { get; set; }
        public string Name { get; set; }
        public int Count { get; set; }
    }
}
