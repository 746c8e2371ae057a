using System.Collections.Generic;
using caldaZo.Common.library.models.pub;

namespace caldaZo.Common.library.models
{
    /// <summary>
    /// availableItemsCount and totalItems are kept as given. They are not worked out from items.
    /// </summary>
    public class SessionDetails
    {
        public AuctionPublic auction { get; set; }
        public List<ItemListerPublic> items { get; set; }
        public int availableItemsCount { get; set; }
        public int totalItems { get; set; }
    }
}
