/*
 * Holds two data shapes for an item page: a response that pairs item details with bidder data, and
 * a selectable entry tied to a button. Setting Selected restyles that button at once, so the
 * button has to be assigned first.
 */
using caldaZo.library.models.pub;
using caldaZo.resources;

using DLToolkit.Forms.Controls;
using Xamarin.Forms;

namespace caldaZo.pages
{
    public class ItemPageResponse
    {
        public ItemPagePublic details { get; set; }
        public BidderPublic bidder { get; set; }
        public ItemPageResponse() { }
    }

    public class GroupedItem
    {
        bool _selected;
        /// <summary>
        /// The setter restyles GroupedItemButton on every assignment, even when the value is
        /// unchanged. If the button is still null, this throws a NullReferenceException.
        /// </summary>
        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                _selected = value;

                if (_selected)
                {
                    GroupedItemButton.BorderColor = Color.FromHex(Constants.Color_Green);
                    GroupedItemButton.TextColor = Color.FromHex(Constants.Color_Green);
                    GroupedItemButton.BackgroundColor = Color.FromHex("#d4f8d4");
                }
                else
                {
                    // Deselecting restores the dark gray border and text on a white background.
                    GroupedItemButton.BorderColor = Color.FromHex(Constants.Color_DarkGray);
                    GroupedItemButton.TextColor = Color.FromHex(Constants.Color_DarkGray);
                    GroupedItemButton.BackgroundColor = Color.White;
                }
            }
        }
        public Button GroupedItemButton { get; set; }
        public int ItemID { get; set; }
    }
}
