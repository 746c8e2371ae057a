/*
 * Data holder for a payment method, holding its name, a credit-card flag and a masked card number.
 */
namespace caldaZo.library.models.pub
{
	public class PaymentMethodPublic
	{
		public int PaymentMethodID { get; set; }
		public string Name { get; set; }
		public bool IsCreditCard { get; set; }
		public string MaskedCreditCardNumber { get; set; }
	}
}
