/*
 * The full public profile of an auctioneer: contact details and address, a description, and
 * merchant type, currency and statement name. The merchant type is kept both as a name and as an
 * integer.
 */
using System;

namespace caldaZo.library.models.pub
{
    public class AuctioneerPublic
    {
        public int AuctioneerID { get; set; }
        public DateTime DateUpdated { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string Province { get; set; }
        public string Country { get; set; }
        public string PostalCode { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string Website { get; set; }
        public string Description { get; set; }
        public string MerchantTypeName { get; set; }
        public string MerchantCurrencyCode { get; set; }
        public string MerchantStatementName { get; set; }
        public int MerchantType { get; set; }
    }
}
