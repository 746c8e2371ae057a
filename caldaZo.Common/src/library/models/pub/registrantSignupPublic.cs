/*
 * Collects the data taken at registrant sign-up: the same contact, name and address fields as
 * RegistrantPublic, plus identity document, bank, birth date, reference, settling agent,
 * membership and firearms-related fields. Email follows the same rules as in RegistrantPublic:
 * null or blank writes are ignored, and a value wrapped in braces reads back as empty.
 */
using System;
using static caldaZo.Common.library.models.pub.BidderPublic;

namespace caldaZo.Common.library.models.pub
{
    public class RegistrantSignupPublic
    {
        public int RegistrantID { get; set; }

        public string Email
        {
            // Returns an empty string when the stored value starts with "{" and ends with "}";
            // otherwise returns the stored value as is.
            get { if (_email.StartsWith("{") && _email.EndsWith("}")) return ""; else return _email; }
            // Ignores null, empty and whitespace-only input, so a blank field in a sign-up form
            // cannot clear an email already held.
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

        /// <summary>
        /// Named differently from RegistrantPublic's SameShippingBillingAddress, so any mapping
        /// between the two classes has to pair these flags explicitly.
        /// </summary>
        public bool SameShippingAddress { get; set; }

        /// <summary>
        /// Initialised to an empty string and never set to null by Email's setter, so the getter's
        /// string checks cannot hit null.
        /// </summary>
        private string _email = "";

        public string CompanyName { get; set; }

        // for UK use
        public string CompanyTaxNumber { get; set; }

        /// <summary>
        /// Identity document details, all free-form strings that are not checked here.
        /// </summary>
        public string IDType { get; set; }
        public string IDNumber { get; set; }
        public string IDProvince { get; set; }
        public string IDCountry { get; set; }

        /// <summary>
        /// Bank account and bank contact details, stored as plain strings with no format rules
        /// applied here.
        /// </summary>
        public string BankAccountNumber { get; set; }
        public string BankName { get; set; }
        public string BankContactName { get; set; }
        public string BankContactPhone { get; set; }
        public string BankContactFax { get; set; }

        /// <summary>
        /// Nullable, so an omitted birth date stays null rather than becoming DateTime.MinValue.
        /// </summary>
        public DateTime? BirthDate { get; set; }

        public string Reference { get; set; }

        public string PICTailTagNumber { get; set; }

        public string SettlingAgent { get; set; }
        public string SettlingAgentContactName { get; set; }
        public string SettlingAgentContactPhone { get; set; }

        public string ExternalMembershipID { get; set; }

        public string FFLPALlicense { get; set; }
        /// <summary>
        /// These yes/no answers and ShippingPreference are bool?, so null (not answered) stays
        /// distinct from an explicit false.
        /// </summary>
        public bool? FirearmsShooter { get; set; }
        public bool? FirearmsCollector { get; set; }
        public string FirearmsGunClub { get; set; }
        public bool? ShippingPreference { get; set; }

    }
}
