using Newtonsoft.Json;
using System;

namespace caldaZo.library.models.pub
{
    /// <summary>
    /// I have refactored the original names in the data contract to follow the c# naming conventions
    /// while using the JSON attribute names to match against the json names in the data contract.
    /// I only needed to replicate some of the Bidder object, as I do not have the need to write to all
    /// the properties.
    /// </summary>

    public class BidderPublic
    {
        /// <summary>
        /// Values are fixed by the service's JSON, which Json.NET reads as these integers by
        /// default, so reordering or renumbering members would misread existing data.
        /// </summary>
        public enum ApprovalStatusType {
            Pending = 0,
            Approved = 1,
            Denied = 2,
            CreditCardBlackListed = 3,
        }

        /* logged in and app callback */
        [JsonProperty("approvalStatus")]
        public ApprovalStatusType? ApprovalStatus { get; set; }
        
        /* checkuser.email, bidder.bidder.contactinfo.email, checkout.user.contactinfo.email - login.html, profile setup */
        [JsonProperty("email")]
        public string Email { get; set; }

        /* bidder.bidder.contactinfo.firstname - app callback, profile setup */
        [JsonProperty("fname")]
        public string FName { get; set; }

        /* bidder.bidder.contactinfo.lastname - app callback, profile setup */
        [JsonProperty("lName")]
        public string LName { get; set; }

        /* bidder.bidder.contactinfo.companyname, profile setup */
        [JsonProperty("companyName")]
        public string CompanyName { get; set; }

        /* bidder.bidder.contactinfo.companytaxnum, profile setup */
        [JsonProperty("companyTaxNumber")]
        public string CompanyTaxNumber { get; set; }

        /* bidder.bidder.billinginfo.address, profile setup */
        [JsonProperty("billingAddress")]
        public string BillingAddress { get; set; }

        /* bidder.bidder.billinginfo.city, profile setup */
        [JsonProperty("billingCity")]
        public string BillingCity { get; set; }

        /* bidder.bidder.billinginfo.provinceid, profile setup */
        [JsonProperty("billingProvinceLocationID")]
        public int? BillingProvinceLocationID { get; set; }

        /* bidder.bidder.billinginfo.provincename, profile setup */
        [JsonProperty("billingProvince")]
        public string BillingProvince { get; set; }

        /* bidder.bidder.billinginfo.billingsubregionid, profile setup */
        [JsonProperty("billingSubRegionLocationID")]
        public int? BillingSubRegionLocationID { get; set; }

        /* bidder.bidder.billinginfo.subregionname, profile setup */
        [JsonProperty("billingSubRegion")]
        public string BillingSubRegion { get; private set; }

        /* bidder.bidder.billinginfo.countryid,  profile setup */
        [JsonProperty("billingCountryLocationID")]
        public int? BillingCountryLocationID { get; set; }

        /* bidder.bidder.billinginfo.countryname, profile setup */
        [JsonProperty("billingCountry")]
        public string BillingCountry { get; set; }

        /* bidder.bidder.billinginfo.postalCode, profile setup */
        [JsonProperty("billingPostalCode")]
        public string BillingPostalCode { get; set; }

        /* bidder.bidder.shippinginfo.address, profile setup */
        [JsonProperty("shippingAddress")]
        public string ShippingAddress { get; set; }

        /* bidder.bidder.shippinginfo.city, profile setup */
        [JsonProperty("shippingCity")]
        public string ShippingCity { get; set; }

        /* bidder.bidder.shippinginfo.provinceid, profile setup */
        [JsonProperty("shippingProvinceLocationID")]
        public int? ShippingProvinceLocationID { get; set; }

        /* bidder.bidder.shippinginfo.provincename, profile setup */
        [JsonProperty("shippingProvince")]
        public string ShippingProvince { get; set; }

        /* bidder.bidder.shippinginfo.subregionid, profile setup */
        [JsonProperty("shippingSubRegionLocationID")]
        public int? ShippingSubRegionLocationID { get; set; }

        /* bidder.bidder.shippinginfo.subregionname, profile setup */
        [JsonProperty("shippingSubRegion")]
        public string ShippingSubRegion { get; private set; }

        /* bidder.bidder.shippinginfo.countryid, profile setup */
        [JsonProperty("shippingCountryLocationID")]
        public int? ShippingCountryLocationID { get; set; }

        /* bidder.bidder.shippinginfo.countryname, profile setup */
        [JsonProperty("shippingCountry")]
        public string ShippingCountry { get; set; }

        /* bidder.bidder.shippinginfo.postalcode, profile setup */
        [JsonProperty("shippingPostalCode")]
        public string ShippingPostalCode { get; set; }

        /* bidder.bidder.contactinfo.mobilephone, profile setup */
        [JsonProperty("cellPhone")]
        public string CellPhone { get; set; }

        /* bidder.bidder.homephone, profile setup */
        [JsonProperty("homePhone")]
        public string HomePhone { get; set; }

        /* bidder.bidder.officephone, profile setup */
        [JsonProperty("workPhone")]
        public string WorkPhone { get; set; }

        /* bidder.bidder.contactifno.fax, profile setup */
        [JsonProperty("fax")]
        public string Fax { get; set; }

        /* bidder.bidder.idinfo.idtype, profile setup */
        [JsonProperty("iDType")]
        public string IDType { get; set; }

        /* bidder.bidder.idinfo.idnumber, profile setup */
        [JsonProperty("iDNumber")]
        public string IDNumber { get; set; }

        /* bidder.bidder.idinfo.provinceid, profile setup */
        [JsonProperty("iDProvinceLocationID")]
        public int? IDProvinceLocationID { get; set; }

        /* bidder.bidder.idinfo.provincename, profile setup */
        [JsonProperty("iDProvince")]
        public string IDProvince { get; set; }

        /* bidder.bidder.idinfo.countryid, profile setup */
        [JsonProperty("iDCountryLocationID")]
        public int? IDCountryLocationID { get; set; }

        /* bidder.bidder.idinfo.countryname, profile setup */
        [JsonProperty("iDCountry")]
        public string IDCountry { get; set; }

        /* bidder.bidder.bankaccount.bankaccountnumber, app callback */
        [JsonProperty("bankAccountNumber")]
        public string BankAccountNumber { get; set; }

        /* bidder.bidder.bankaccount.bankname, profile setup */
        [JsonProperty("bankName")]
        public string BankName { get; set; }

        /* bidder.bidder.bankaccount.bankcontact.fullname, profile setup */
        [JsonProperty("bankContactName")]
        public string BankContactName { get; set; }

        /* bidder.bidder.bankaccount.bankcontact.phone, profile setup */
        [JsonProperty("bankContactPhone")]
        public string BankContactPhone { get; set; }

        /* bidder.bidder.bankaccount.bankcontact.fax, profile setup */
        [JsonProperty("bankContactFax")]
        public string BankContactFax { get; set; }

        /* bidder.bidder.birthdate, profile setup */
        [JsonProperty("birthDate")]
        public DateTime? BirthDate { get; set; }

        /* bidder.bidder.reference, profile setup */
        [JsonProperty("reference")]
        public string Reference { get; set; }

        /* bidder.bidder.referalrepresentative, profile setup */
        [JsonProperty("referralRepresentative")]
        public string ReferralRepresentative { get; set; }

        /* bidder.bidder.limit.isOwnLimitProvided, profile setup {may not need to do anything */
        [JsonProperty("spendingLimit")]
        public decimal? SpendingLimit { get; set; }

        /// <summary>
        /// Unlike SpendingLimit this is not nullable, so a missing or null field leaves 0 rather
        /// than "unknown"; an explicit JSON null here makes Json.NET throw instead of
        /// deserializing.
        /// </summary>
        [JsonProperty("spendingLimitUsed")]
        public decimal SpendingLimitUsed { get; set; }

        /* bidder.bidder.pictailnumber, profile setups */
        [JsonProperty("pICTailTagNumber")]
        public string PICTailTagNumber { get; set; }

        /* bidder.bidder.settlingagent, profile setup */
        [JsonProperty("settlingAgent")]
        public string SettlingAgent { get; set; }

        /* bidder.bidder.settlingagentcontact.name, profile setup */
        [JsonProperty("settlingAgentContactName")]
        public string SettlingAgentContactName { get; set; }

        /* bidder.bidder.settlingagentcontact.phone, profile setup */
        [JsonProperty("settlingAgentContactPhone")]
        public string SettlingAgentContactPhone { get; set; }

        /* bidder.bidder.fflpalinfo.pallicense, profile setup */
        [JsonProperty("externalMembershipID")]
        public string ExternalMembershipID { get; set; }

        /* bidder.bidder.fflpalinfo.fflpallicense, profile setup */
        [JsonProperty("fFLPALLicense")]
        public string FFLPALLicense { get; set; }

        /* fflpalexpirydate, profile setup */
        [JsonProperty("fFLPALLicenseExpiry")]
        public DateTime? FFLPALLicenseExpiry { get; set; }

        /* bidder.bidder.interestsinfo.shooter, profile setup */
        [JsonProperty("firearmsShooter")]
        public bool? FirearmsShooter { get; set; }

        /* bidder.bidder.interestsinfo.collector, profile setup */
        [JsonProperty("firearmsCollector")]
        public bool? FirearmsCollector { get; set; }

        /* bidder.bidder.interestsinfo.gunclub, profile setup */
        [JsonProperty("firearmsGunClub")]
        public string FirearmsGunClub { get; set; }

        /// <summary>
        /// Nullable so an absent field stays null and can be told apart from an explicit false.
        /// </summary>
        [JsonProperty("shippingPreference")]
        public bool? ShippingPreference { get; set; }

        /// <summary>
        /// Nullable id, so a profile without a registered payment method deserializes to null
        /// rather than 0.
        /// </summary>
        [JsonProperty("registrantPaymentMethodID")]
        public int? RegistrantPaymentMethodID { get; set; }

        /// <summary>
        /// Kept separate from RegistrantPaymentMethodID; both are nullable, and nothing in this
        /// class makes one follow the other.
        /// </summary>
        [JsonProperty("preferredPaymentMethodID")]
        public int? PreferredPaymentMethodID { get; set; }

        /// <summary>
        /// Not nullable, so an absent field reads as false, and the billing and shipping fields are
        /// kept as separate values rather than one being copied into the other.
        /// </summary>
        [JsonProperty("isSameAddressForBillingAndShipping")]
        public bool IsSameAddressForBillingAndShipping { get; set; }

        /* bidder.bidder.howheardaboutauction, profile setup */
        [JsonProperty("howHeardAboutAuction")]
        public string HowHeardAboutAuction { get; set; }

        /* bidder.bidder.sessionreminderemailnotif.enable, profile setup */
        [JsonProperty("enableAuctionSessionReminder")]
        public bool EnableAuctionSessionReminder { get; set; }

        /* bidder.bidder.outbidnotif.enable, profile setup */
        [JsonProperty("enableOutBidNotification")]
        public bool EnableOutBidNotification { get; set; }

        /* bidder.bidder.sendoutbidsms, profile setup */
        [JsonProperty("enableOutbidSmsAlert")]
        public bool EnableOutbidSmsAlert { get; set; }
    }
}
