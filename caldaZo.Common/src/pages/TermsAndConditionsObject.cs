/*
 * Defines a plain data holder with settable title, auctioneer name and terms text for an auction,
 * whose properties Newtonsoft.Json can fill by name.
 */
using caldaZo;
using caldaZo.Common.library.utility;
using caldaZo.Common.pages;
using caldaZo.Common.resources;
using Newtonsoft.Json;
using Refractored.XamForms.PullToRefresh;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace caldaZo.Common.pages
{
    class TermsAndConditionsObject {
        public string auctionTitle { get; set; }
        public string auctioneerName { get; set; }
        public string auctionTerms { get; set; }
    }
}
