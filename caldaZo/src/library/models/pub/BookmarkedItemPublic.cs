/*
 * Holds an item ID and title, which Newtonsoft.Json reads and writes under the keys itemID and
 * title.
 */
using Newtonsoft.Json;

namespace caldaZo.library.models.pub
{
    public class BookmarkedItemPublic
    {
        [JsonProperty("itemID")]
        public int ItemID { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }
    }
}
