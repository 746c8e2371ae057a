/*
 * A short auctioneer summary for listings: name, contact details, the next session, a description,
 * an image URL and a page index, with a computed location line.
 */
using System;

namespace caldaZo.library.models.pub
{
    public class AuctioneerPublicMinimal
    {
        public int AuctioneerID { get; set; }
        public DateTime DateUpdated { get; set; }
        public string Name { get; set; }
        public string City { get; set; }
        public string Province { get; set; }
        public string Country { get; set; }
        public string Phone { get; set; }
        public string Website { get; set; }
        public DateTime NextSessionDate { get; set; }
        public int NextSessionID { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The parts are joined with ", " without any null or blank check. For example, a null City
        /// with Province "P" and Country "C" gives ", P, C".
        /// </summary>
        public String Location { get { return City + ", " + Province + ", " + Country; } }
        public string AuctioneerImageUrl { get; set; }
        public int OnPage { get; set; }
    }
}
