/*
 * Describes one payment method by ID and name, with a credit-card flag and a masked card number
 * string.
 */
namespace caldaZo.Common.library.models.pub
{
    public class PaymentMethodPublic
    {
        public int PaymentMethodID { get; set; }

        public string Name { get; set; }

        public bool IsCreditCard { get; set; }

        public string MaskedCreditCardNumber { get; set; }

    }
}
