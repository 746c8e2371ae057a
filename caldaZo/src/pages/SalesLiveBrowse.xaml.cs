/*
 * Plain property holders with no logic: one pairs a list of public item listings with a total
 * count, one groups five facet lists, and two facet shapes differ only in whether Value is an int
 * or a string.
 */
using Plugin.Share;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Refractored.XamForms.PullToRefresh;
using DLToolkit.Forms.Controls;

namespace caldaZo.pages
{
    internal class CloudsearchItems
    {
        public List<library.models.pub.ItemListerPublic> items { get; set; }
        /// <summary>
        /// Nothing ties this to items.Count, so the two can differ.
        /// </summary>
        public int totalItems { get; set; }
    }

    internal class CloudsearchFilters
    {
        /// <summary>
        /// Each list here uses the numeric shape, so every entry carries an int Value with its Name
        /// and Count.
        /// </summary>
        public List<CloudSearchNumericFacetDetail> CategoryResults { get; set; }
        public List<CloudSearchNumericFacetDetail> CountryLocationResults { get; set; }
        public List<CloudSearchNumericFacetDetail> YearResults { get; set; }
        public List<CloudSearchNumericFacetDetail> SessionTypeResults { get; set; }
        public List<CloudSearchNumericFacetDetail> AuctioneerResults { get; set; }
    }

    public class CloudSearchNumericFacetDetail
    {
        public int Value { get; set; }

        public string Name { get; set; }

        public int Count { get; set; }
    }

    public class CloudSearchStringFacetDetail
    {
        public string Value { get; set; }

        public string Name { get; set; }

        public int Count { get; set; }
    }
}
