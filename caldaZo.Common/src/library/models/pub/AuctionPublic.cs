/*
 * Describes one auction as plain settable properties: auctioneer identity, text sections, venue
 * address and coordinates, fee and flags, plus the current session's id, dates and time zone name.
 * Two members take their types from elsewhere: BidderApprovalStatus reuses the enum nested in
 * BidderPublic, and BiddingState uses the enum nested in BiddingState. There is no logic, so every
 * value is whatever the caller or deserializer assigns.
 */
using System;

namespace caldaZo.Common.library.models.pub
{
    public class AuctionPublic
    {
        public Int32 AuctionID { get; set; }
        /// <summary>
        /// Non-nullable here, so an unset value reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime AuctioneerDateUpdated { get; set; }
        public Int32 AuctioneerID { get; set; }
        public String AuctioneerName { get; set; }
        public String AuctioneerWebsite { get; set; }
        public String AuctioneerCity { get; set; }
        public String AuctioneerProvince { get; set; }
        public String AuctioneerCountry { get; set; }
        public Boolean Demo { get; set; }


        public String Title { get; set; }
        public String Description { get; set; }

        public Int32? NextSessionID { get; set; }

        public String CurrencyCode { get; set; }

        public String ShippingDetails { get; set; }
        public String PaymentDetails { get; set; }
        public String TaxDetails { get; set; }
        public String OtherDetails { get; set; }
        public String Terms { get; set; }

        public String Address { get; set; }
        public String City { get; set; }
        public String Province { get; set; }
        public String PostalCode { get; set; }
        public String Country { get; set; }
        public String Phone { get; set; }
        public String PhoneTollFree { get; set; }
        /// <summary>
        /// Coordinates are decimal, not double; callers that need double must convert them.
        /// </summary>
        public Decimal Latitude { get; set; }
        public Decimal Longitude { get; set; }
        public decimal EventFee { get; set; }
        public Boolean EnableAutoApprove { get; set; }
        public Boolean EnableSpendingLimit { get; set; }

        /// <summary>
        /// Nullable, so besides the four BidderPublic.ApprovalStatusType values it can also hold no
        /// status at all.
        /// </summary>
        public BidderPublic.ApprovalStatusType? BidderApprovalStatus { get; set; }

        public Boolean Concluded { get; set; }

        public BiddingState.BiddingStateType BiddingState { get; set; }

        public Int32 SessionID { get; set; }
        /// <summary>
        /// SessionDate and SessionDateLocal are separate plain DateTime values; nothing here
        /// derives one from the other or from TimeZoneName.
        /// </summary>
        public DateTime SessionDate { get; set; }
        public String SessionTitle { get; set; }
        public DateTime SessionDateLocal { get; set; }
        public String TimeZoneName { get; set; }

        public String PreviewDetails { get; set; }

        public Boolean LiveSwitch { get; set; }

        public Boolean MaskAllItemsAsUndisclosed { get; set; }
    }
}
