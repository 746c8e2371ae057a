using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using caldaZo.Common.library.models.pub;
using caldaZo.Common.resources;
using Newtonsoft.Json;

namespace caldaZo.Common.library.logic
{
    /// <summary>
    /// Item calls shared by the item lists.
    /// </summary>
    public static class Items
    {
        /// <summary>
        /// How many listed items on each side of the last one shown are refreshed.
        /// </summary>
        private const int REFRESH_RANGE = 10;

        /// <summary>
        /// Fetches fresh figures (bids, time left, bookmark and alert state) for the items shown
        /// around lastLoadedItem, by ID, so a list can update them in place without reloading a
        /// page. With no lastLoadedItem the items at the top of the list are refreshed. Returns
        /// the fresh items, or null when the request fails.
        /// </summary>
        public static async Task<List<ItemListerPublic>> LoadItemsByIDData(ItemListerPublic lastLoadedItem, ObservableCollection<ItemListerPublic> items)
        {
            if (items.Count == 0)
            {
                return new List<ItemListerPublic>();
            }

            int index = lastLoadedItem == null ? 0 : Math.Max(0, items.IndexOf(lastLoadedItem));
            int first = Math.Max(0, index - REFRESH_RANGE);
            int last = Math.Min(items.Count - 1, index + REFRESH_RANGE);

            List<int> itemIDs = items.Skip(first).Take(last - first + 1).Select(i => i.ItemID).ToList();

            var response = await Api.SendRequestAsync(HttpMethod.Get, App.ApplicationSetting.AppEndpoints.CommonAPI + Endpoints.Items_Refresh.Replace("{{itemIDs}}", string.Join("&ids=", itemIDs)));

            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<List<ItemListerPublic>>(await response.Content.ReadAsStringAsync());
            }

            return null;
        }
    }
}
