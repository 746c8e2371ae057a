namespace caldaZo.Common.library.models
{
    /// <summary>
    /// A preferred payment method of an auction's sign-up settings
    /// (AuctionSignupPublic.PreferredPaymentMethods). No caller reads its fields, so none are
    /// declared.
    /// </summary>
    public class AuctionPaymentMethod
    {
    }
}
