/*
 * Keeps only the five identifying members that also appear in AuctionApprovalPublic, with none of
 * its sign-up settings.
 */
using System;

namespace caldaZo.Common.library.models.pub
{
    public class AuctionApprovalPublicMinimal
    {
        public Int32 AuctionID { get; set; }
        public Int32 AuctioneerID { get; set; }
        public String AuctioneerName { get; set; }
        public String Title { get; set; }
        public DateTime? AuctioneerDateUpdated { get; set; }
    }
}
