/*
 * Carries an auctioneer's profile as plain settable properties: contact and address text, a
 * description, and merchant details, where the numeric MerchantType sits beside its name, currency
 * and statement name. There is no logic, so values are exactly what gets assigned.
 */
using caldaZo.Common.library.utility;
using System;

namespace caldaZo.Common.library.models.pub
{
    public class AuctioneerPublic
    {
        public Int32 AuctioneerID { get; set; }

        /// <summary>
        /// Non-nullable, so an unset value reads as DateTime.MinValue.
        /// </summary>
        public DateTime DateUpdated { get; set; }

        public String Name { get; set; }

        public String Address { get; set; }

        public String City { get; set; }

        public String Province { get; set; }

        public String Country { get; set; }

        public String PostalCode { get; set; }

        public String Phone { get; set; }

        public String Fax { get; set; }

        public String Email { get; set; }

        public String Website { get; set; }

        public String Description { get; set; }

        public String MerchantTypeName { get; set; }

        public String MerchantCurrencyCode { get; set; }

        public String MerchantStatementName { get; set; }

        public Int32 MerchantType { get; set; }
    }
}
