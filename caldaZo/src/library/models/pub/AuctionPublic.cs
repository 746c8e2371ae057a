/*
 * A public model of one auction, joined with its auctioneer and one session. It covers titles and
 * description, currency and detail texts, address, phone and coordinates, the event fee, approval
 * and spending-limit settings, the concluded flag and bidding state, and the session's ID, dates,
 * time zone and live switch.
 */
using System;

namespace caldaZo.library.models.pub
{
    public class AuctionPublic
    {
        public int AuctionID { get; set; }
        public DateTime AuctioneerDateUpdated { get; set; }
        public int AuctioneerID { get; set; }
        public string AuctioneerName { get; set; }
        public string AuctioneerWebsite { get; set; }
        public string AuctioneerCity { get; set; }
        public string AuctioneerProvince { get; set; }
        public string AuctioneerCountry { get; set; }
        public bool Demo { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }

        public int? NextSessionID { get; set; }

        public string CurrencyCode { get; set; }
        public string ShippingDetails { get; set; }
        public string PaymentDetails { get; set; }
        public string TaxDetails { get; set; }
        public string OtherDetails { get; set; }
        public string Terms { get; set; }

        public string Address { get; set; }
        public string City { get; set; }
        public string Province { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string Phone { get; set; }
        public string PhoneTollFree { get; set; }
        /// <summary>
        /// Latitude and Longitude are decimals that default to 0 when not set.
        /// </summary>
        public decimal Latitude { get; set; }
        public decimal Longitude { get; set; }

        public decimal EventFee { get; set; }
        public bool EnableAutoApprove { get; set; }
        public bool EnableSpendingLimit { get; set; }
        /// <summary>
        /// This is nullable, unlike the other settings, so "no status" can be told apart from any
        /// value of the enum.
        /// </summary>
        public BidderPublic.ApprovalStatusType? BidderApprovalStatus { get; set; }

        public bool Concluded { get; set; }
        /// <summary>
        /// Here the bidding state is an enum. AuctionSessionPublicMinimal holds the same idea as a
        /// plain string and matches it against fixed names.
        /// </summary>
        public BiddingState.BiddingStateType BiddingState { get; set; }

        public int SessionID { get; set; }
        public DateTime SessionDate { get; set; }
        public string SessionTitle { get; set; }
        /// <summary>
        /// SessionDateLocal is kept beside SessionDate, together with TimeZoneName, so the session
        /// time can be shown without converting it here.
        /// </summary>
        public DateTime SessionDateLocal { get; set; }
        public string TimeZoneName { get; set; }
        public string PreviewDetails { get; set; }
        public bool LiveSwitch { get; set; }
    }
}
