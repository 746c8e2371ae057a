/*
 * Groups a list of public item listers with an integer pagination count.
 */
using caldaZo.library.models.pub;
using System.Collections.Generic;

namespace caldaZo.pages {
    public class SubscribedItemsObj {
        public List<ItemListerPublic> Items { get; set; }
        public int PaginationCount { get; set; }
    }
}
