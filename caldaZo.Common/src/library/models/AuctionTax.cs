namespace caldaZo.Common.library.models
{
    /// <summary>
    /// One tax entry of an item page (ItemPagePublic.Taxes). The app only carries the list and
    /// reads none of its fields, so none are declared.
    /// </summary>
    public class AuctionTax
    {
    }
}
