using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace caldaZo.Common.library.models
{
    /// <summary>
    /// Contains Item information for this auction.
    /// </summary>
    public class Item
    {
        // fields
        private Dictionary<int, string> _mediaURLs = null;
        private int _quantity;

        // public properties

        /// <summary>
        /// The item ID.
        /// </summary>
        public int ItemID { get; set; }

        /// <summary>
        /// The DateTime this item was created.
        /// </summary>
        public DateTime DateCreated { get; set; }

        /// <summary>
        /// The DateTime this item was last updated.
        /// </summary>
        public DateTime DateUpdated { get; set; }

        /// <summary>
        /// The group ID this item belongs to.
        /// </summary>
        public int ItemGroupID { get; set; }

        /// <summary>
        /// The category ID this item belongs to.
        /// </summary>
        public int? CategoryID { get; set; }

        /// <summary>
        /// The category name this item belongs to.
        /// </summary>
        public string CategoryName { get; set; }

        /// <summary>
        /// The parent category ID this item belongs to.
        /// </summary>
        public int? ParentCategoryID { get; set; }

        /// <summary>
        /// The parent category name this item belongs to.
        /// </summary>
        public string ParentCategoryName { get; set; }

        /// <summary>
        /// The item Lot number.
        /// </summary>
        public int Lot { get; set; }

        /// <summary>
        /// The item alphanumeric Lot number.
        /// </summary>
        public string ALot { get; set; }

        /// <summary>
        /// The item title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The item description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The item quantity.
        /// </summary>
        public int Quantity {
            get
            {
                // An item whose Quantity was never assigned reads 0 here, because only the setter
                // applies the minimum of one.
                return _quantity;
            }
            set
            {
                // Zero and negative values become 1, so an assigned quantity is never below one;
                // for example, setting -3 stores 1.
                _quantity = value > 0 ? value : 1;
            }
        }

        /// <summary>
        /// The item's low estimate.
        /// </summary>
        public decimal? LowEstimate { get; set; }

        /// <summary>
        /// The item's high estimate.
        /// </summary>
        public decimal? HighEstimate { get; set; }

        /// <summary>
        /// The number of images associated with this item.
        /// </summary>
        public int ImageCount { get; set; }

        /// <summary>
        /// The current bidder's username.
        /// </summary>
        public string CurrentBidderUsername { get; set; }

        /// <summary>
        /// The current bid amount.
        /// </summary>
        public decimal? CurrentBidAmount { get; set; }

        /// <summary>
        /// The winning bid ID.
        /// </summary>
        public int? WinningBidID { get; set; }

        /// <summary>
        /// The invoice id associated with this item.
        /// </summary>
        public int? InvoiceID { get; set; }


        /// <summary>
        /// The item's hit count.
        /// </summary>
        public int HitCount { get; set; }

        /// <summary>
        /// The item's media URLs.
        /// </summary>
        public Dictionary<int, string> MediaURLs
        {
            get
            {
                // Created on first read, so this getter never returns null and callers can add
                // entries without checking first.
                if (_mediaURLs == null)
                {
                    _mediaURLs = new Dictionary<int, string>();
                }

                return _mediaURLs;
            }
            set
            {
                // Null is accepted here; the next read then replaces it with a new empty
                // dictionary.
                _mediaURLs = value;
            }
        }

        /// <summary>
        /// No member has the value 0, so default(ItemsListSortOrder) is not a named order. Values
        /// are explicit and skip 9 through 12; keep existing numbers when adding members, because a
        /// stored or transmitted value maps to its member by number.
        /// </summary>
        public enum ItemsListSortOrder
        {
            LotAscending = 1,

            LotDescending = 2,
            StartPriceAscending = 3,
            StartPriceDescending = 4,
            EstimatedPriceAscending = 5,
            EstimatedPriceDescending = 6,
            BidAmountAscending = 7,
            BidAmountDescending = 8,
            TimeEndingAscending = 13,
            TimeEndingDescending = 14,
            // The order a timed session's list starts in: by time left, soonest to close first. It is
            // TimeEndingAscending under another name, so the sort picker, keyed by value, shows it.
            TimeLeftOpenFirst = 13,
        }
    }
}
