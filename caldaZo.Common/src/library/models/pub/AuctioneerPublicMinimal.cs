/*
 * Carries a trimmed auctioneer summary for lists, adding the next session's date and id, an image
 * URL and a page number. Its only computed member is Location.
 */
using caldaZo.Common.library.utility;
using System;

namespace caldaZo.Common.library.models.pub
{
    public class AuctioneerPublicMinimal
    {
        public Int32 AuctioneerID { get; set; }

        public DateTime DateUpdated { get; set; }

        public String Name { get; set; }

        public String City { get; set; }

        public String Province { get; set; }

        public String Country { get; set; }

        public String Phone { get; set; }

        public String Website { get; set; }

        public DateTime NextSessionDate { get; set; }

        public Int32 NextSessionID { get; set; }

        public String Description { get; set; }

        public String Location
        {
            get
            {
                // Joins the three parts with no blank check: City "A", Province "B", Country "C"
                // gives "A, B, C", and a null City gives ", B, C" since concatenating null adds
                // nothing.
                return City + ", " + Province + ", " + Country;
            }
        }

        public String AuctioneerImageUrl { get; set; }
        public Int32 OnPage { get; set; }
    }
}
