/*
 * Holds a registrant's payment method, with card number, security code, cardholder name, expiry
 * and billing address, and exposes a read-only expiry string built from the month and year.
 */
namespace caldaZo.Common.library.models.pub
{
    public class RegistrantPaymentMethodPublic
    {
        public int RegistrantPaymentMethodID { get; set; }

        public string CreditCardNumber { get; set; }

        public string Cvc { get; set; }

        public string FullName { get; set; }

        public int ExpiryMonth { get; set; }

        public int ExpiryYear { get; set; }

        public string Address { get; set; }

        public string City { get; set; }

        public string PostalCode { get; set; }

        public string Province { get; set; }

        public string Country { get; set; }

        public int PaymentMethodID { get; set; }

        public string PaymentMethodName { get; set; }

        /// <summary>
        /// Has an internal setter, so code outside this assembly can read it but cannot assign it.
        /// </summary>
        public string AuctioneerName { get; internal set; }

        public string Merchant { get; set; }

        public string ExpiryDate
        {
            get
            {
                // Joins the two numbers with no padding; for example, ExpiryMonth 3 and ExpiryYear
                // 27 give "3/27", and unset values give "0/0".
                return ExpiryMonth.ToString()+"/"+ ExpiryYear.ToString();
            }
        }
    }
}
