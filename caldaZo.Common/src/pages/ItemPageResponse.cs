/*
 * Pairs an item page's details with its bidder, and links a selectable item to a Button whose
 * border, text and background colors follow its Selected state.
 */
using caldaZo.Common.library.models.pub;
using caldaZo.Common.resources;
using Xamarin.Forms;

namespace caldaZo.Common.pages
{
    public class ItemPageResponse
    {
        public ItemPagePublic details { get; set; }
        public BidderPublic bidder { get; set; }
    }

    public class GroupedItem
    {
        private bool _selected;
        public bool Selected
        {
            get { return _selected; }
            // Restyles GroupedItemButton on every assignment, even when the value is unchanged, so
            // GroupedItemButton must be set before Selected is; otherwise it throws a
            // NullReferenceException.
            set
            {
                _selected = value;

                if (_selected)
                {
                    this.GroupedItemButton.BorderColor = Color.FromHex(Constants.Color_Green);
                    this.GroupedItemButton.TextColor = Color.FromHex(Constants.Color_Green);
                    this.GroupedItemButton.BackgroundColor = Color.FromHex("#d4f8d4");
                }
                else
                {
                    this.GroupedItemButton.BorderColor = Color.FromHex(Constants.Color_DarkGray);
                    this.GroupedItemButton.TextColor = Color.FromHex(Constants.Color_DarkGray);
                    this.GroupedItemButton.BackgroundColor = Color.White;
                }
            }
        }
        public Button GroupedItemButton { get; set; }
        public int ItemID { get; set; }
    }
}
