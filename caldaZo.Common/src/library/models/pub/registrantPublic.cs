/*
 * Carries a registrant's profile: names, contact numbers, separate billing and shipping addresses
 * with location IDs, and company fields. Only Email has logic: null or blank writes are ignored,
 * and a stored value wrapped in braces reads back as empty.
 */
using System;
using static caldaZo.Common.library.models.pub.BidderPublic;

namespace caldaZo.Common.library.models.pub
{
    public class RegistrantPublic
    {
        public int RegistrantID { get; set; }

        /// <summary>
        /// Email reads through the _email backing field, which is filtered on both read and write.
        /// </summary>
        public string Email
        {
            // A stored value that starts with "{" and ends with "}" is returned as an empty
            // string; any other value is returned unchanged.
            get { if (_email.StartsWith("{") && _email.EndsWith("}")) return ""; else return _email; }
            // Null, empty or whitespace-only assignments are dropped and the previous value is
            // kept; accepted values are stored as given, without trimming.
            set { if ((value != null) && (value.Trim().Length > 0)) { _email = value; } }
        }

        public string Username { get; set; }

        public string FName { get; set; }

        public string LName { get; set; }

        public string BillingAddress { get; set; }

        public string BillingCity { get; set; }

        public int? BillingProvinceLocationID { get; set; }

        public string BillingProvince { get; set; }

        public int? BillingSubRegionLocationID { get; set; }

        public int? BillingCountryLocationID { get; set; }

        public string BillingCountry { get; set; }

        public string BillingPostalCode { get; set; }

        public string ShippingAddress { get; set; }

        public string ShippingCity { get; set; }

        public int? ShippingProvinceLocationID { get; set; }

        public string ShippingProvince { get; set; }

        public int? ShippingSubRegionLocationID { get; set; }

        public int? ShippingCountryLocationID { get; set; }

        public string ShippingCountry { get; set; }

        public string ShippingPostalCode { get; set; }

        public string CellPhone { get; set; }

        public string HomePhone { get; set; }

        public string WorkPhone { get; set; }

        public string Fax { get; set; }

        public bool CellPhoneVerified { get; set; }

        public bool SameShippingBillingAddress { get; set; }

        /// <summary>
        /// Starts as an empty string, and the setter never assigns null, so the getter's StartsWith
        /// and EndsWith calls always have a string to work on.
        /// </summary>
        private string _email = "";

        public string CompanyName { get; set; }

        public string CompanyTaxNumber { get; set; }

        public string BirthPlace { get; set; }

        public string Salutation { get; set; }

        public string MName { get; set; }

        public string Suffix { get; set; }

        public string ShippingCareOf { get; set; }

        public string BillingCareOf { get; set; }

        public int ShippingAddressType { get; set; }

        
    }
}
