namespace caldaZo.Common.library.models
{
    /// <summary>
    /// One buyer's premium entry of an item page (ItemPagePublic.BuyersPremiums). The app only
    /// carries the list and reads none of its fields, so none are declared.
    /// </summary>
    public class BuyersPremium
    {
    }
}
