/*
 * Data holder for a registrant signing up. It carries much the same contact, billing, shipping and
 * Email handling as RegistrantPublic, and adds identity, banking, birth date, reference, settling
 * agent and firearms fields. Email is the only member with logic.
 */
using System;

namespace caldaZo.library.models.pub
{
    public class RegistrantSignupPublic
    {
        public int RegistrantID { get; set; }
        /// <summary>
        /// Same rules as RegistrantPublic.Email: null or blank assignments are dropped and the
        /// earlier value is kept, and a brace-wrapped stored value such as "{x}" reads back as an
        /// empty string.
        /// </summary>
        public string Email { get { if (_email.StartsWith("{") && _email.EndsWith("}")) { return ""; } else { return _email; } } set { if (value != null && value.Trim().Length > 0) { _email = value; } } }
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
        /// This is named SameShippingAddress here, while RegistrantPublic uses
        /// SameShippingBillingAddress, so copying between the two types by property name will not
        /// pair these two properties.
        /// </summary>
        public bool SameShippingAddress { get; set; }
        public string CompanyName { get; set; }
        public string CompanyTaxNumber { get; set; }
        public string IDType { get; set; }
        public string IDNumber { get; set; }
        public string IDProvince { get; set; }
        public string IDCountry { get; set; }
        public string BankAccountNumber { get; set; }
        public string BankName { get; set; }
        public string BankContactName { get; set; }
        public string BankContactPhone { get; set; }
        public string BankContactFax { get; set; }
        public DateTime? BirthDate { get; set; }
        public string Reference { get; set; }
        public string PICTailTagNumber { get; set; }
        public string SettlingAgent { get; set; }
        public string SettlingAgentContactName { get; set; }
        public string SettlingAgentContactPhone { get; set; }
        public string ExternalMembershipID { get; set; }
        public string FFLPALlicense { get; set; }
        /// <summary>
        /// These nullable flags, like ShippingPreference below, have three states: true, false, or
        /// null when unset.
        /// </summary>
        public bool? FirearmsShooter { get; set; }
        public bool? FirearmsCollector { get; set; }
        public string FirearmsGunClub { get; set; }
        public bool? ShippingPreference { get; set; }
        /// <summary>
        /// Initialised to an empty string so the getter never calls StartsWith on null.
        /// </summary>
        private string _email = "";
    }
}
