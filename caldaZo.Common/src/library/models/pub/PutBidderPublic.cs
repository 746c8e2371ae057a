/*
 * Carries a bidder and that bidder's payment method together; both properties start as new
 * non-null instances, so callers can set their members without creating them first.
 */
namespace caldaZo.Common.library.models.pub
{
    public class PutBidderPublic
    {
        public BidderPublic Bidder { get; set; } = new BidderPublic();
        public RegistrantPaymentMethodPublic PaymentMethod { get; set; } = new RegistrantPaymentMethodPublic();
    }
}
