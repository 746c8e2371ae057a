/*
 * Plain data holder pairing a list of public item listings with a separately stored
 * available-items count.
 */
using caldaZo.Common.library.models;
using caldaZo.Common.library.models.pub;
using Newtonsoft.Json;
using Plugin.Connectivity;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace caldaZo.Common.pages
{
    public class MyItemsObj
    {
        public List<ItemListerPublic> items { set; get; }
        /// <summary>
        /// Set independently of items, so it need not equal items.Count.
        /// </summary>
        public int availableItemsCount { set; get; }
    }
}
