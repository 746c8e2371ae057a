/*
 * Holds one bookmarked item as only its integer ID and title.
 */
using System;

namespace caldaZo.Common.library.models.pub
{
    public class BookmarkedItemPublic
    {
        public Int32 ItemID { get; set; }

        public String Title { get; set; }
    }
}
