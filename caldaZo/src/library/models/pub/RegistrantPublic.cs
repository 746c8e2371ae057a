/*
 * Data holder for a registrant's contact, billing, shipping and company details. Email is the only
 * member with logic, and that logic filters both what it stores and what it returns.
 */
using System;

namespace caldaZo.library.models.pub
{
	public class RegistrantPublic
	{
        public int RegistrantID { get; set; }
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
        public bool SameShippingBillingAddress { get; set; }
		public string CompanyName { get; set; }
		public string CompanyTaxNumber { get; set; }
        /// <summary>
        /// Starts as an empty string, and the setter never stores null, so the getter's StartsWith
        /// and EndsWith calls always have a string to work on.
        /// </summary>
        private string _email = "";
	}
}
