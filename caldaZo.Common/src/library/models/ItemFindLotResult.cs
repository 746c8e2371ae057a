namespace caldaZo.Common.library.models
{
    /// <summary>
    /// Answer to a find-by-lot request: the item with that lot and the list page that holds it
    /// for the page size and sort order sent. ItemID 0 means no item has that lot.
    /// </summary>
    public class ItemFindLotResult
    {
        public int ItemID { get; set; }
        public int PageNumber { get; set; }
    }
}
