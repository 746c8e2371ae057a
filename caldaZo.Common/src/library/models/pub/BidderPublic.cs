/*
 * Holds a bidder's registration record as settable properties: approval status, name and company,
 * billing and shipping addresses, phone numbers, ID and bank details, spending limits, livestock
 * and firearms extras, payment choices and notification switches. Most optional values are
 * nullable, so null marks "not given" apart from false or 0, while the non-nullable ones default
 * to false or 0. Each location is kept twice, as a nullable LocationID and as a name string, and
 * the class does not keep the pair in step.
 */
using System;

namespace caldaZo.Common.library.models.pub
{
    public class BidderPublic
    {
        /// <summary>
        /// Members get implicit values 0 to 3 in declaration order, so reordering or inserting a
        /// member shifts the number of any status stored or sent as an integer.
        /// </summary>
        public enum ApprovalStatusType
        {
            Pending,
            Approved,
            Denied,
            CreditCardBlackListed
        }

        /// <summary>
        /// Nullable, so a bidder can carry no status at all in addition to the four enum values.
        /// </summary>
        public ApprovalStatusType? ApprovalStatus { get; set; }

        public String Email { get; set; }
        public String FName { get; set; }
        public String LName { get; set; }

        public String CompanyName { get; set; }
        public String CompanyTaxNumber { get; set; }
        public String BillingAddress { get; set; }
        public String BillingCity { get; set; }
        /// <summary>
        /// The nullable location id and the BillingProvince string that follows are set separately;
        /// assigning one does not update the other.
        /// </summary>
        public Int32? BillingProvinceLocationID { get; set; }

        public String BillingProvince { get; set; }
        public Int32? BillingSubRegionLocationID { get; set; }
        /// <summary>
        /// Private setter: code outside this class can read BillingSubRegion but cannot assign it,
        /// and the same holds for ShippingSubRegion.
        /// </summary>
        public String BillingSubRegion { get; private set; }
        public Int32? BillingCountryLocationID { get; set; }

        public String BillingCountry { get; set; }
        public String BillingPostalCode { get; set; }
        public String ShippingAddress { get; set; }
        public String ShippingCity { get; set; }
        public Int32? ShippingProvinceLocationID { get; set; }

        public String ShippingProvince { get; set; }
        public Int32? ShippingSubRegionLocationID { get; set; }
        public String ShippingSubRegion { get; private set; }
        public Int32? ShippingCountryLocationID { get; set; }

        public String ShippingCountry { get; set; }
        public String ShippingPostalCode { get; set; }
        public String CellPhone { get; set; }
        public String HomePhone { get; set; }
        public String WorkPhone { get; set; }

        public String Fax { get; set; }

        public String IDType { get; set; }

        public String IDNumber { get; set; }
        public Int32? IDProvinceLocationID { get; set; }

        public String IDProvince { get; set; }
        public Int32? IDCountryLocationID { get; set; }

        public String IDCountry { get; set; }

        public String BankAccountNumber { get; set; }
        public String BankName { get; set; }
        public String BankContactName { get; set; }
        public String BankContactPhone { get; set; }
        public String BankContactFax { get; set; }

        public DateTime? BirthDate { get; set; }

        public String BirthPlace { get; set; }
        public String Reference { get; set; }

        public String ReferralRepresentative { get; set; }
        /// <summary>
        /// Nullable, so no limit is distinct from a limit of 0, whereas SpendingLimitUsed below is
        /// non-nullable and starts at 0.
        /// </summary>
        public Decimal? SpendingLimit { get; set; }

        public Decimal SpendingLimitUsed { get; set; }

        public String PICTailTagNumber { get; set; }

        public String SettlingAgent { get; set; }
        public String SettlingAgentContactName { get; set; }
        public String SettlingAgentContactPhone { get; set; }

        public String ExternalMembershipID { get; set; }

        public String FFLPALLicense { get; set; }
        public DateTime? FFLPALLicenseExpiry { get; set; }
        public Boolean? FirearmsShooter { get; set; }
        public Boolean? FirearmsCollector { get; set; }
        public String FirearmsGunClub { get; set; }
        /// <summary>
        /// A three-state flag: true, false or null for no preference recorded.
        /// </summary>
        public Boolean? ShippingPreference { get; set; }
        /// <summary>
        /// Both payment method references are nullable ints, null when none is chosen.
        /// </summary>
        public Int32? RegistrantPaymentMethodID { get; set; }
        public Int32? PreferredPaymentMethodID { get; set; }

        /// <summary>
        /// A plain flag; setting it does not copy billing fields into shipping fields or the
        /// reverse.
        /// </summary>
        public Boolean IsSameAddressForBillingAndShipping { get; set; }
        public String HowHeardAboutAuction { get; set; }
        public String Salutation { get; set; }
        public String MName { get; set; }
        public String Suffix { get; set; }

        public String BillingCareOf { get; set; }
        public String ShippingCareOf { get; set; }
        /// <summary>
        /// Non-nullable int, so an unset value reads as 0 rather than null.
        /// </summary>
        public Int32 ShippingAddressType { get; set; }

        public Boolean HasLastApprovedAuctionSpendingLimit { get; set; }

        public Boolean IsNewBidder { get; set; }

        /// <summary>
        /// can be null, so it is optional
        /// </summary>
        public Decimal? PreviousBidderSpendingLimit { get; set; }

        public Boolean EnableAuctionSessionReminder { get; set; }
        public Boolean EnableOutBidNotification { get; set; }
        public Boolean EnableOutbidSmsAlert { get; set; }
    }
}
